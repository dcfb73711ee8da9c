/*
 * Shows a live two-channel level meter in the console. A background thread runs the native
 * KickStartListening while Main polls GetSmallSample about ten times a second. Each poll takes one
 * sample byte per channel, scales it to a 0..20 level, fills the static channel1 and channel2 bar
 * rows through BuildVolBars, then redraws the whole screen.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace VolumeMeterConsole
{
    class Program
    {
        private const int FULL_VOLUME_LEVEL = 20;

        private static string[] channel1 = new string[FULL_VOLUME_LEVEL];
        private static string[] channel2 = new string[FULL_VOLUME_LEVEL];

        /// <summary>
        /// The native GetSmallSample writes into this 32-byte buffer, and also reports the bit
        /// depth and channel count.
        /// </summary>
        private static byte[] bytesDvCapturedData = new byte[32];

        private static int iDvBitDepth = 0;
        private static int iDvChannels = 0;

        [DllImport("VolumeMeterDLL.dll", EntryPoint = "GetSmallSample", CallingConvention = CallingConvention.Cdecl)]
        public static extern void GetSmallSample(
          ref int dvBitDepth,
          ref int dvChannels,
          byte[] dvCapturedData);

        [DllImport("VolumeMeterDLL.dll", EntryPoint = "KickStartListening", CallingConvention = CallingConvention.Cdecl)]
        public static extern void KickStartListening();

        static void Main(string[] args)
        {
            int numListeningDots = 0;
            string listeningDots = "";

            var listenThread = new Thread(KickStartListening);
            listenThread.Start();

            try
            {
                // Any exception is swallowed, so the meter still runs when the console rejects
                // this size.
                Console.SetWindowSize(40, 50);
            }
            catch { }

            while (true)
            {
                GetSmallSample(ref iDvBitDepth, ref iDvChannels, bytesDvCapturedData);

                byte ch1 = bytesDvCapturedData[0];
                // For stereo, the second channel is read bitDepth/8 bytes in; with 16-bit samples
                // that is byte 2. For mono, that column stays empty.
                byte ch2 = (iDvChannels == 2) ? bytesDvCapturedData[iDvBitDepth / 8] : Convert.ToByte(0);

                int ch1VolLvl = CalcDummyVolumeLevel(ch1);
                int ch2VolLvl = CalcDummyVolumeLevel(ch2);

                BuildVolBars(ch1VolLvl, ch2VolLvl);

                string dummyVolMeter = "\n\n\n     *******************************" +
                                       "\n     *                             *" +
                                       "\n     *   Cool Dummy Volume Meter   *" +
                                       "\n     *                             *" +
                                       "\n     *        by DemoAuthor        *" +
                                       "\n     *                             *" +
                                       "\n     *******************************\n\n";

                numListeningDots++;

                // The dot count cycles 1, 2, 3, 0, so the label grows and then resets.
                if (numListeningDots > 3)
                {
                    numListeningDots = 0;
                    listeningDots = "";
                }

                listeningDots = "";
                for (int i = 0; i < numListeningDots; i++)
                {
                    listeningDots += ".";
                }

                dummyVolMeter += "          Listening" + listeningDots + "\n\n";

                // The rows are printed from index 19 down, so the highest level appears at the top
                // of the screen.
                for (int i = 19; i > 0; i--)
                {
                    dummyVolMeter += "          " + channel1[i] + "  " + channel2[i] + "\n";
                }

                Console.Write(dummyVolMeter);

                Thread.Sleep(100);

                // Clearing after the sleep keeps each frame visible for about 100 ms before it is
                // redrawn.
                Console.Clear();
            }
        }

        private static void BuildVolBars(int volLvlCh1, int volLvlCh2)
        {
            for (int i = 19; i > 0; i--)
            {
                // A row is filled when its index is at most the level. For example, level 10 fills
                // rows 1 to 10.
                channel1[i] = (i > volLvlCh1) ? "   " : "===";
                channel2[i] = (i > volLvlCh2) ? "   " : "===";
            }
        }

        private static int CalcDummyVolumeLevel(byte byteInput)
        {
            // The sample byte is signed, so its magnitude is 0..128; 128 scales to 20 like 127.
            // The int cast matters: Math.Abs of the sbyte -128 throws.
            int intInput = Math.Abs((int)(sbyte)byteInput);

            // The scaling truncates: byte 0xC0 is -64, and 64 * 20 / 127 gives 10.
            return (intInput * FULL_VOLUME_LEVEL) / 0x7F;
        }
    }
}
