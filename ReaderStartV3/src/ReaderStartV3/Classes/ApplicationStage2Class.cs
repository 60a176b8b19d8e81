/*
 * Defines immutable reader-setting presets as init-only properties and offers eight shared
 * instances: dynamic and static, less-tags and many-tags, for Gen3 and Gen4. Several values match
 * in every preset: CommunicationProfile 255, all four port cutoff times 250, and
 * TransmitGetEPCsPreSelect and AutoQ true. The presets differ only in tag limit, the
 * select-without-filter flag, the two SRM profiles and the Bypass/Preamp pair. Equals is not
 * overridden, so two presets with equal values are still distinct objects.
 */
using Caliburn.Micro;

namespace ReaderStartV3.Classes
{
    public class ApplicationStage2Class : PropertyChangedBase
    {
        /// <summary>
        /// Presets use either 128 or 4294967295, which is uint.MaxValue, the largest value this
        /// property can hold.
        /// </summary>
        public uint TagCountLimit { get; init; }
        public bool TransmitSelectIfNoFilterIsOn { get; init; }
        public bool TransmitGetEPCsPreSelect { get; init; }
        public byte CommunicationProfile { get; init; }
        /// <summary>
        /// Gen3 presets set 0x1F and 0x0A (31 and 10). Gen4 presets set 104 here, and in
        /// SRMProfile2 they set 101 for dynamic or 103 for static.
        /// </summary>
        public byte SRMProfile1 { get; init; }
        public byte SRMProfile2 { get; init; }
        /// <summary>
        /// In every preset Bypass and Preamp hold opposite values; only the Gen4 static presets
        /// have Bypass off and Preamp on.
        /// </summary>
        public bool Bypass { get; init; }
        public bool Preamp { get; init; }
        public uint CutoffTimePort1 { get; init; }
        public uint CutoffTimePort2 { get; init; }
        public uint CutoffTimePort3 { get; init; }
        public uint CutoffTimePort4 { get; init; }
        public bool AutoQ { get; init; }
        
//*Gen3*
        public static ApplicationStage2Class ApplicationDynamicLessTagsGen3 { get; } = new ApplicationStage2Class
        {
            TagCountLimit = 128,
            TransmitSelectIfNoFilterIsOn = false,
            TransmitGetEPCsPreSelect = true,
            CommunicationProfile = 255,
            SRMProfile1 = 0x1f, //31
            SRMProfile2 = 0x0A, //10
            Bypass = true,
            Preamp = false,
            CutoffTimePort1 = 250,
            CutoffTimePort2 = 250,
            CutoffTimePort3 = 250,
            CutoffTimePort4 = 250,
            AutoQ = true 
        };
        
        /// <summary>
        /// Differs from ApplicationDynamicLessTagsGen3 only in TagCountLimit.
        /// </summary>
        public static ApplicationStage2Class ApplicationDynamicManyTagsGen3 { get; } = new ApplicationStage2Class
        {
            TagCountLimit = 4294967295,
            TransmitSelectIfNoFilterIsOn = false,
            TransmitGetEPCsPreSelect = true,
            CommunicationProfile = 255,
            SRMProfile1 = 0x1f, //31
            SRMProfile2 = 0x0A, //10
            Bypass = true,
            Preamp = false,
            CutoffTimePort1 = 250,
            CutoffTimePort2 = 250,
            CutoffTimePort3 = 250,
            CutoffTimePort4 = 250,
            AutoQ = true 
        };

        /// <summary>
        /// Only the two static less-tags presets set TransmitSelectIfNoFilterIsOn to true; the
        /// static many-tags presets keep it false, like the dynamic ones.
        /// </summary>
        public static ApplicationStage2Class ApplicationStaticLessTagsGen3 { get; } = new ApplicationStage2Class
        {
            TagCountLimit = 128,
            TransmitSelectIfNoFilterIsOn = true,
            TransmitGetEPCsPreSelect = true,
            CommunicationProfile = 255,
            SRMProfile1 = 0x1f, //31
            SRMProfile2 = 0x0A, //10
            Bypass = true,
            Preamp = false,
            CutoffTimePort1 = 250,
            CutoffTimePort2 = 250,
            CutoffTimePort3 = 250,
            CutoffTimePort4 = 250,
            AutoQ = true       
        };
        
        /// <summary>
        /// Holds the same value in every property as ApplicationDynamicManyTagsGen3, yet is a
        /// separate instance, so a reference comparison still tells the two apart.
        /// </summary>
        public static ApplicationStage2Class ApplicationStaticManyTagsGen3 { get; } = new ApplicationStage2Class
        {
            TagCountLimit = 4294967295,
            TransmitSelectIfNoFilterIsOn = false,
            TransmitGetEPCsPreSelect = true,
            CommunicationProfile = 255,
            SRMProfile1 = 0x1f, //31
            SRMProfile2 = 0x0A, //10
            Bypass = true,
            Preamp = false,
            CutoffTimePort1 = 250,
            CutoffTimePort2 = 250,
            CutoffTimePort3 = 250,
            CutoffTimePort4 = 250,
            AutoQ = true        
        };
        
//*Gen4*
        public static ApplicationStage2Class ApplicationDynamicLessTagsGen4 { get; } = new ApplicationStage2Class
        {
            TagCountLimit = 128,
            TransmitSelectIfNoFilterIsOn = false,
            TransmitGetEPCsPreSelect = true,
            CommunicationProfile = 255,
            SRMProfile1 = 104,//0x68,
            SRMProfile2 = 101,//0x65,
            Bypass = true,
            Preamp = false,
            CutoffTimePort1 = 250,
            CutoffTimePort2 = 250,
            CutoffTimePort3 = 250,
            CutoffTimePort4 = 250,
            AutoQ = true         
        };

        /// <summary>
        /// Differs from the Gen4 dynamic less-tags preset only in TagCountLimit.
        /// </summary>
        public static ApplicationStage2Class ApplicationDynamicManyTagsGen4 { get; } = new ApplicationStage2Class
        {
            TagCountLimit = 4294967295,
            TransmitSelectIfNoFilterIsOn = false,
            TransmitGetEPCsPreSelect = true,
            CommunicationProfile = 255,
            SRMProfile1 = 104,//0x68,
            SRMProfile2 = 101,//0x65,
            Bypass = true,
            Preamp = false,
            CutoffTimePort1 = 250,
            CutoffTimePort2 = 250,
            CutoffTimePort3 = 250,
            CutoffTimePort4 = 250,
            AutoQ = true         
        };
        
        /// <summary>
        /// Unlike the Gen4 dynamic presets, this one uses 103 for SRMProfile2 and turns Bypass off
        /// and Preamp on.
        /// </summary>
        public static ApplicationStage2Class ApplicationStaticLessTagsGen4 { get; } = new ApplicationStage2Class
        {
            TagCountLimit = 128,
            TransmitSelectIfNoFilterIsOn = true,
            TransmitGetEPCsPreSelect = true,
            CommunicationProfile = 255,
            SRMProfile1 = 104,//0x68,
            SRMProfile2 = 103,//0x67,
            Bypass = false,
            Preamp = true,
            CutoffTimePort1 = 250,
            CutoffTimePort2 = 250,
            CutoffTimePort3 = 250,
            CutoffTimePort4 = 250,
            AutoQ = true       
        };
        
        /// <summary>
        /// Same as ApplicationStaticLessTagsGen4 except for the maximum tag limit and
        /// TransmitSelectIfNoFilterIsOn being false.
        /// </summary>
        public static ApplicationStage2Class ApplicationStaticManyTagsGen4 { get; } = new ApplicationStage2Class
        {
            TagCountLimit = 4294967295,
            TransmitSelectIfNoFilterIsOn = false,
            TransmitGetEPCsPreSelect = true,
            CommunicationProfile = 255,
            SRMProfile1 = 104,//0x68,
            SRMProfile2 = 103,//0x67,
            Bypass = false,
            Preamp = true,
            CutoffTimePort1 = 250,
            CutoffTimePort2 = 250,
            CutoffTimePort3 = 250,
            CutoffTimePort4 = 250,
            AutoQ = true        
        };
    }
}
