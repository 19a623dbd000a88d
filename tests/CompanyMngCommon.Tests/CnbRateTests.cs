/*
 * Checks dbUtils.getCNBrate against a CnbRateServer process started under mono, which serves two
 * daily lists written to a temporary folder. The test queries under the cs-CZ culture, whose
 * decimal separator is the comma the lists use. The finally block restores the previous culture
 * and stops the server whatever the asserts do.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;
using Xunit;

namespace CompanyMngCommon.Tests
{
    public class CnbRateTests
    {
        [Fact]
        public void RatesComeFromTheDailyListOfTheDate()
        {
            string sFolder = Path.Combine(Path.GetTempPath(), "CompanyMngCommon.Tests.rates");
            Directory.CreateDirectory(sFolder);
            File.WriteAllText(Path.Combine(sFolder, "2026-03-05.txt"), "EMU|euro|1|EUR|25,345\nJaponsko|jen|100|JPY|15,000\nUSA|dolar|1|USD|20,275\n");
            File.WriteAllText(Path.Combine(sFolder, "2026-03-06.txt"), "EMU|euro|1|EUR|25,000\nUSA|dolar|1|USD|20,000\n");
            string sServer = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CnbRateServer.exe");
            // the port is the one that App.config's CNBrateHttp names
            Process server = Process.Start(new ProcessStartInfo("mono", "\"" + sServer + "\" 18765 \"" + sFolder + "\"") { UseShellExecute = false, RedirectStandardOutput = true });
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            try
            {
                // ReadLine blocks until the server prints its first line, which it does only after
                // its listener has started, so no query comes too early.
                Assert.StartsWith("Listening", server.StandardOutput.ReadLine());
                Thread.CurrentThread.CurrentCulture = new CultureInfo("cs-CZ");
                dbUtils dbu = new dbUtils();
                float fRate;

                Assert.True(dbu.getCNBrate("EUR", "CZK", new DateTime(2026, 3, 5), out fRate));
                Assert.Equal(25.345f, fRate);
                dbu.getCNBrate("EUR", "USD", new DateTime(2026, 3, 5), out fRate);
                // Neither side is CZK, so the expected cross rate is the euro's koruna rate over
                // the dollar's, 25.345 / 20.275, compared to five decimals.
                Assert.Equal(25.345f / 20.275f, fRate, 5);
                dbu.getCNBrate("EUR", "CZK", new DateTime(2026, 3, 6), out fRate);
                Assert.Equal(25f, fRate);
                dbu.getCNBrate("USD", "USD", new DateTime(2026, 3, 6), out fRate);
                Assert.Equal(1f, fRate);
                // the yen is listed per 100
                dbu.getCNBrate("JPY", "CZK", new DateTime(2026, 3, 5), out fRate);
                // 15,000 korun for 100 yen gives 0.15 per yen.
                Assert.Equal(0.15f, fRate, 5);
                // no list for the date
                Assert.False(dbu.getCNBrate("EUR", "CZK", new DateTime(2026, 3, 7), out fRate));
                // The server answers 404 for a day with no file, and the call returns false with
                // the rate 0.
                Assert.Equal(0f, fRate);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
                // The server loops forever, so it is killed unless it has already ended.
                if (!server.HasExited) server.Kill();
            }
        }
    }
}
