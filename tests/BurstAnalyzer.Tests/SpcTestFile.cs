using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Burst_Analyzer;

namespace BurstAnalyzer.Tests
{
    /// <summary>
    /// Writes a small SPC-130 FIFO data file (.set with binary header, .spc with 4-byte records):
    /// 50 ns macrotime clock, 256 microtime bins of 0.1953125 ns.
    /// </summary>
    internal static class SpcTestFile
    {
        public const double TickNs = 50, MicroBinNs = 0.1953125;

        public struct Photon { public long Tick; public int Router; public int MicroBin; }

        /// <summary>1 s of background (2 kHz on router 0, 1 kHz on router 1); with bursts, three
        /// 5 ms bursts (100 and 50 kHz) at 0.2, 0.5 and 0.8 s. Microtime: 5 ns + Exp(2.5 ns).</summary>
        public static List<Photon> Make(bool bursts, int seed = 1)
        {
            var rnd = new Random(seed);
            var list = new List<Photon>();
            Action<double, double, int, double> poisson = (start_s, length_s, router, rate_Hz) =>
            {
                double t = start_s;
                while ((t += -Math.Log(1 - rnd.NextDouble()) / rate_Hz) < start_s + length_s)
                {
                    int bin = (int)((5 - 2.5 * Math.Log(1 - rnd.NextDouble())) / MicroBinNs);
                    list.Add(new Photon { Tick = (long)(t * 1e9 / TickNs), Router = router, MicroBin = Math.Min(bin, 255) });
                }
            };
            poisson(0, 1, 0, 2000);
            poisson(0, 1, 1, 1000);
            if (bursts)
                foreach (double b in new[] { 0.2, 0.5, 0.8 })
                {
                    poisson(b, 0.005, 0, 100000);
                    poisson(b, 0.005, 1, 50000);
                }
            return list.OrderBy(p => p.Tick).ToList();
        }

        /// <summary>Writes name.set (and name.spc unless writeSpc is false); returns the .set path.</summary>
        public static string Write(string dir, string name, List<Photon> photons, string module = "SPC-130", bool writeSpc = true)
        {
            string info = "*IDENTIFICATION\r\n  ID : SPC Setup & Data File\r\n  Contents : " + module + " FIFO test data\r\n*END\r\n";
            string setup = "*SETUP\r\nSYS_PARA_BEGIN:\r\n  #SP [SP_MODE,I,10]\r\n  #SP [SP_ADC_RE,I,256]\r\n  #SP [SP_TAC_R,F,5E-08]\r\n"
                + "  #SP [SP_TAC_G,I,1]\r\n  #SP [SP_TAC_OF,F,0.0]\r\n  #SP [SP_TAC_TC,F,1.953125E-10]\r\n  #SP [SP_PHOT_F,U," + photons.Count + "]\r\nSYS_PARA_END:\r\n*END\r\n";
            string setPath = Path.Combine(dir, name + ".set");
            using (var w = new BinaryWriter(File.Create(setPath)))
            {
                w.Write((short)1); w.Write(42); w.Write((short)info.Length);
                w.Write(42 + info.Length); w.Write((short)setup.Length);
                w.Write(new byte[42 - 14]);
                w.Write(Encoding.ASCII.GetBytes(info));
                w.Write(Encoding.ASCII.GetBytes(setup));
            }
            if (!writeSpc)
                return setPath;
            using (var w = new BinaryWriter(File.Create(Path.ChangeExtension(setPath, ".spc"))))
            {
                w.Write(new byte[] { 0xF4, 0x01, 0x00, 0x80 });
                long overflows = 0;
                foreach (var p in photons)
                {
                    long cnt = p.Tick / 4096 - overflows;
                    if (cnt > 0)
                        w.Write(new byte[] { (byte)cnt, (byte)(cnt >> 8), (byte)(cnt >> 16), (byte)(0xC0 | (cnt >> 24 & 0x0F)) });
                    overflows += cnt;
                    int mt = (int)(p.Tick % 4096), adc = 255 - p.MicroBin;
                    w.Write(new byte[] { (byte)mt, (byte)((mt >> 8 & 0x0F) | p.Router << 4), (byte)adc, (byte)(adc >> 8 & 0x0F) });
                }
            }
            return setPath;
        }

        /// <summary>Writes the pair, indexes it and reads the index, as loading a file does.</summary>
        public static ClassSpcFile Open(List<Photon> photons)
        {
            var file = new ClassSpcFile(Write(NewDir(), "data", photons), 16, Const.TimeTraceCountMax);
            file.CreateIndexFiles();
            file.ReadIndexFiles();
            return file;
        }

        public static string NewDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "ba_tests_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }
    }
}
