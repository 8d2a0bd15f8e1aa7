/*
 * Runs a console loop over one IqrfUartComm link. It first sends two direction-setting requests.
 * After that, it asks for temperature, humidity and an I/O state on each eleventh 100 ms pass, and
 * it sends one of two value-setting sequences when the C or O key is pressed. Every exchange
 * follows the same order on one shared 128-byte buffer: a DpaFrame method writes the request into
 * it and returns its length, Send transmits that many bytes, a first Receive is checked as a
 * confirmation, and a second Receive is parsed or validated as the reply. Each exchange sits in
 * its own try block, so a failure is printed and the program moves on to the next one.
 */
using System;
using System.Threading;
using IqrfDpaLib;

namespace IqrfComm
{
    class Program
    {
        static void Main(string[] args)
        {
            Console.WriteLine("Press ESC to exit application.");

            // Pass counter for the polling block in the main loop; it is reset to 0 whenever that
            // block runs.
            int iActivity = 0;

            // Single link used by every exchange below; it is built once from the port name, 57600
            // and a two-second span, and nothing closes it because the program ends only through
            // Environment.Exit.
            IqrfUartComm coordinator = new IqrfUartComm(@"COM6", 57600, TimeSpan.FromSeconds(2));
            // Reused in both directions: each request builder overwrites it and each Receive
            // overwrites it again, so nothing in it survives from one step to the next.
            byte[] buffer = new byte[128];

            // Set direction settings for PIR
            DigitalIoDirectionSettings[] directionPir =
            {
                new DigitalIoDirectionSettings()
                {
                    // Direction and Mask both set bit 0, the same bit that the I/O state read
                    // later prints from PortA.
                    Port = 0,
                    Direction = 0x01,
                    Mask = 0x01
                }
            };

            // Set direction settings for Relay
            DigitalIoDirectionSettings[] directionRelay =
            {
                new DigitalIoDirectionSettings()
                {
                    // Two entries with direction bits cleared: bit 0 on port 0, and bit 2 (mask
                    // 0x04) on port 2.
                    Port = 0,
                    Direction = 0x00,
                    Mask = 0x01
                },
                new DigitalIoDirectionSettings()
                {
                    Port = 2,
                    Direction = 0x00,
                    Mask = 0x04
                }
            };

            // Turn on for LEDG
            DigitalIoValueSettings[] ledGreenOn =
            {
                new DigitalIoValueSettings()
                {
                    // Entries are sent in this order; the first and last differ only in Par3
                    // (0x01, then 0x00), and the middle entry is identical to the middle entry of
                    // ledGreenOff.
                    Par1 = 0,
                    Par2 = 1,
                    Par3 = 0x01,
                },
                new DigitalIoValueSettings()
                {
                    Par1 = 0xFF,
                    Par2 = 0xB8,
                    Par3 = 0x0B,
                },
                new DigitalIoValueSettings()
                {
                    Par1 = 0,
                    Par2 = 1,
                    Par3 = 0x00,
                }
            };

            // Turn off for LEDG
            DigitalIoValueSettings[] ledGreenOff =
            {
                new DigitalIoValueSettings()
                {
                    // Same three-step shape as ledGreenOn, but the outer entries use Par1 0x02 and
                    // Par2 0x04, with Par3 first set to the mask value 0x04 and then cleared to
                    // 0x00.
                    Par1 = 0x02,
                    Par2 = 0x04,
                    Par3 = 0x04,
                },
                new DigitalIoValueSettings()
                {
                    Par1 = 0xFF,
                    Par2 = 0xB8,
                    Par3 = 0x0B,
                },
                new DigitalIoValueSettings()
                {
                    Par1 = 0x02,
                    Par2 = 0x04,
                    Par3 = 0x00,
                }
            };

            // Runs before the main loop so the direction bits are sent before any I/O read or
            // write; a failure here is only printed, and the loop still starts.
            try
            {
                Console.WriteLine(DateTime.Now.TimeOfDay + "\tDirection settings PIR");
                int i = DpaFrame.IoDirectionReq(buffer, 1, directionPir);
                coordinator.Send(buffer, i);
                coordinator.Receive(buffer);
                // The confirmation has to be checked before the second Receive, because that call
                // overwrites the buffer with the final reply.
                DpaFrame.ParseConfirmationRsp(buffer);
                coordinator.Receive(buffer);
                DpaFrame.ValidateIoDirectionRsp(buffer);
                Console.WriteLine(" \t\t\tOK");
            }
            catch (Exception ex)
            {
                Console.WriteLine(" \t\t\tFailed: " + ex.Message);
            }

            try
            {
                Console.WriteLine(DateTime.Now.TimeOfDay + "\tDirection settings Relay");
                // Sent with 2 as the second argument, the same value used by the C and O
                // value-setting requests.
                int i = DpaFrame.IoDirectionReq(buffer, 2, directionRelay);
                coordinator.Send(buffer, i);
                coordinator.Receive(buffer);
                DpaFrame.ParseConfirmationRsp(buffer);
                coordinator.Receive(buffer);
                DpaFrame.ValidateIoDirectionRsp(buffer);
                Console.WriteLine(" \t\t\tOK");
            }
            catch (Exception ex)
            {
                Console.WriteLine(" \t\t\tFailed: " + ex.Message);
            }

            // Main loop
            while (true)
            {
                // Post-increment compares the old value, so the block runs when the counter had
                // reached 10, which is on the 11th pass after each reset; that gives about 1.1 s
                // of sleep between runs, plus the time the requests themselves take.
                if (iActivity++ == 10) // Every second
                {
                    iActivity = 0;
                    Console.WriteLine(DateTime.Now.TimeOfDay + "\tReading sensor values\n");

                    try
                    {
                        // The same SensorCmd goes into both the request and ParseSensorRsp, so the
                        // parser is told which reading it should expect in the reply.
                        int i = DpaFrame.SensorReq(buffer, 100, SensorCmd.Temperature);
                        coordinator.Send(buffer, i);
                        coordinator.Receive(buffer);
                        DpaFrame.ParseConfirmationRsp(buffer);
                        coordinator.Receive(buffer);
                        Console.WriteLine(" \t\t\tTemperature value {0}", DpaFrame.ParseSensorRsp(buffer, SensorCmd.Temperature));
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(" \t\t\tFailed: " + ex.Message);
                    }

                    try
                    {
                        int i = DpaFrame.SensorReq(buffer, 100, SensorCmd.Humidity);
                        coordinator.Send(buffer, i);
                        coordinator.Receive(buffer);
                        DpaFrame.ParseConfirmationRsp(buffer);
                        coordinator.Receive(buffer);
                        Console.WriteLine(" \t\t\tHumidity value {0}", DpaFrame.ParseSensorRsp(buffer, SensorCmd.Humidity));
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(" \t\t\tFailed: " + ex.Message);
                    }

                    Console.WriteLine(DateTime.Now.TimeOfDay + "\tGetting I/O state\n");

                    try
                    {
                        // Read with 1 as the second argument, the value given to the PIR direction
                        // request.
                        int i = DpaFrame.IoGetReq(buffer, 1);
                        coordinator.Send(buffer, i);
                        coordinator.Receive(buffer);
                        DpaFrame.ParseConfirmationRsp(buffer);
                        coordinator.Receive(buffer);
                        DigitalIoState state = DpaFrame.ParseIoGetRsp(buffer);
                        // Masks PortA with 0x01, so only bit 0 is printed, as 0 or 1.
                        Console.WriteLine(" \t\tIO State: " + (state.PortA & 0x01));
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(" \t\tFailed: " + ex.Message);
                    }
                }

                // Checking KeyAvailable first keeps the loop from blocking on input, so polling
                // goes on while no key is pressed; ReadKey(true) then takes the key without
                // echoing it.
                if (Console.KeyAvailable)
                {
                    // Read pressed key
                    ConsoleKeyInfo key = Console.ReadKey(true);
                    switch (key.Key)
                    {
                        case ConsoleKey.Escape:
                            // The only way out of the endless loop; the process ends at once, and
                            // the link is left open.
                            Environment.Exit(0);
                            break;

                        case ConsoleKey.C:
                            Console.WriteLine(DateTime.Now.TimeOfDay + "\tDirection settings");

                            try
                            {
                                // Sends all three ledGreenOn entries in one request; the second
                                // Receive replaces the confirmation in the buffer and is then
                                // validated.
                                int i = DpaFrame.IoSetReq(buffer, 2, ledGreenOn);
                                coordinator.Send(buffer, i);
                                coordinator.Receive(buffer);
                                DpaFrame.ParseConfirmationRsp(buffer);
                                coordinator.Receive(buffer); // Second response
                                DpaFrame.ValidateIoSetRsp(buffer);
                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine(" \t\tFailed: " + ex.Message);
                            }

                            break;

                        case ConsoleKey.O:
                            Console.WriteLine(DateTime.Now.TimeOfDay + "\tDirection settings");

                            try
                            {
                                // Same exchange as the C key, but it sends the ledGreenOff entries
                                // instead.
                                int i = DpaFrame.IoSetReq(buffer, 2, ledGreenOff);
                                coordinator.Send(buffer, i);
                                coordinator.Receive(buffer);
                                DpaFrame.ParseConfirmationRsp(buffer);
                                coordinator.Receive(buffer); // Second response
                                DpaFrame.ValidateIoSetRsp(buffer);
                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine(" \t\tFailed: " + ex.Message);
                            }

                            break;
                    }
                }

                // Sets the length of one pass, which the counter above counts in; time spent on
                // I/O adds to it.
                Thread.Sleep(100);
            }
        }
    }
}
