/*
 * Builds the list of output cards the access manager can address. A "GPIO" card numbered 0 with
 * the reader's outputs always comes first. When AppVersion.GreaterEqual_1_2_0 holds, one card is
 * added per KRAI antenna port that answers cleanly and reports LED support, numbered 128 plus the
 * 1-based port number. When AppVersion.GreaterEqual_1_9_0 holds, an "LED" card numbered 256
 * follows, holding the LED set that fits the reader's generation. The ports are queried one after
 * another with awaited reader calls, so the run time grows with the port count.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using ReaderStartV3.Caliburn;
using ReaderStartV3.Classes;
using ReaderStartV3.Enums;
using ReaderStartV3.Interfaces;
using ReaderStartV3.Properties;
using RRU4DotNet;

namespace ReaderStartV3.ViewModels.Apps.AccessManager
{
    internal partial class AppAccessManagerViewModel : AppLicenseManagementClass, IHandle<CaliburnMessageClass>
    {
        private async Task<List<Classes.Apps.AccessManager.GPIOCardClass>> RefreshGPIOCardsOutputTask()
        {
            // The GPIO card is added even when GlobalReader.Outputs is null; it then gets an empty
            // list rather than null. Each reader output becomes a GPIOOutputClass built from its
            // description and number.
            List<Classes.Apps.AccessManager.GPIOCardClass> result = new List<Classes.Apps.AccessManager.GPIOCardClass>
            {
                new Classes.Apps.AccessManager.GPIOCardClass(
                    "GPIO",
                    0,
                    null,
                    GlobalReader.Outputs?
                        .Select(c => new Classes.Apps.AccessManager.GPIOOutputClass(c.Description, c.Number, false))
                        .ToList<IKeyValue>() ?? new List<IKeyValue>(),
                    false
                )
            };

            if (AppVersion.GreaterEqual_1_2_0)
            {
                // The loop index is 0-based but reader ports are 1-based: i = 0 queries port 1
                // and, if it qualifies, yields card number 129.
                for (int i = 0; i < GlobalReader.NumberOfAntennaPorts; ++i)
                {
                    var krai = await ReaderFunctionsClass.ReaderFunctions.KRAIGetPortInfoTask((byte)(i + 1));
                    // A port is skipped without any card or exception when the reply is null,
                    // carries an error code, timed out or has a result flag other than OK.
                    if (krai != null && krai.ReaderErrorCode == tReaderErrorCode.ERR_NO_ERROR && krai.Timeout == false
                        && krai.ResultData.ResultFlag == tResultFlag.OK)
                    {
                        Classes.KRAIAntennaClass ant = new Classes.KRAIAntennaClass(krai.ResultData.AntennaID,
                            krai.ResultData.AntennaCount);
                        // Only ports whose antenna ID and count mark them as LED-capable become
                        // cards, and each such card lists the Gen3 basic LEDs.
                        if (ant.LEDable == true)
                        {
                            result.Add(new Classes.Apps.AccessManager.GPIOCardClass(
                                $"KRAI {Resources.AntennaPort} {i + 1}",
                                128 + i + 1,
                                null,
                                LEDClass.Gen3BasicLEDs.Select(l => l as IKeyValue).ToList(),
                                false
                            ));
                        }
                    }
                }
            }

            if (AppVersion.GreaterEqual_1_9_0)
            {
                List<IKeyValue> LEDs = new List<IKeyValue>();
                // Gen3 readers can get the basic set, the high-end set, both or neither, depending
                // on their flags. Gen4 readers get the Gen4 set. Any other generation leaves the
                // list empty, but the LED card is still added.
                switch (GlobalReader.ReaderGeneration)
                {
                    case EnumReaderGeneration.Gen3:
                        if (GlobalReader.HasGen3BasicLED == true)
                        {
                            LEDs.AddRange(LEDClass.Gen3BasicLEDs);
                        }
                        
                        if (GlobalReader.HasGen3HighEndLED == true)
                        {
                            LEDs.AddRange(LEDClass.Gen3HighEndLEDs);
                        }

                        break;
                        
                    case EnumReaderGeneration.Gen4:
                        LEDs.AddRange(LEDClass.Gen4LEDs);
                        break;
                }
                result.Add(new Classes.Apps.AccessManager.GPIOCardClass("LED", 256, null, LEDs, false));
            }
            return result;
        }
    }
}
