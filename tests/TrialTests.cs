using System;
using System.Globalization;
using System.IO;
using System.Linq;
using MAMPCore.Model;
using MAMPCore.Utility;
using Xunit;
using Settings = MAMPCore.Settings.Settings;

namespace Suite.Tests
{
    public class TrialTests
    {
        private static readonly CultureInfo enUS = new CultureInfo("en-US");

        public TrialTests()
        {
            // xUnit builds a new instance per test, so each test gets a fresh, empty data folder
            // and database.
            AppDomain.CurrentDomain.SetData("DataDirectory", Path.Combine(Path.GetTempPath(), "trial-" + Guid.NewGuid().ToString("N")) + "/");
            // The value is static; resetting it stops one test's result from leaking into the
            // next.
            TemplateChecker.SetDataForList = null;
        }

        private static xdebugCacheModelTypes Check(xdebugCacheModel cacheModel = null)
        {
            using (var dataContext = new Model())
            {
                // Both tables are read fresh on each check, so whatever an earlier check stored is
                // seen.
                return (cacheModel ?? new xdebugCacheModel()).InitDataCache(dataContext.phpcachesdatael.ToList(), dataContext.phpcachesdataelva.ToList());
            }
        }

        /// <summary>Stores in row 1 of phpcachesdataelva as the app does: a start date or a serial.</summary>
        private static void Store(string text)
        {
            using (var dataContext = new Model())
            {
                // The app keeps the trial start or serial only in row 1; the row is created if
                // missing.
                var row = dataContext.phpcachesdataelva.SingleOrDefault(a => a.id == 1);
                if (row == null)
                {
                    row = dataContext.phpcachesdataelva.Add(new phpcachesdataelva { id = 1 });
                }
                row.text = text;
                dataContext.SaveChanges();
            }
        }

        private static string StartDaysBack(int days)
        {
            // Formatted with en-US and encoded the way the app stores it, so parsing doesn't
            // depend on the machine's culture.
            return Conversions.basicconverttoenc(DateTime.Now.AddDays(-days).ToString(enUS));
        }

        [Fact]
        public void A_first_start_begins_the_trial_without_its_limits()
        {
            // With nothing stored the first check warns; the start it records is what the next
            // check finds.
            Assert.Equal(xdebugCacheModelTypes.FatalNoStartWarning, Check());
            Assert.False(TemplateChecker.DoISkip());
            // Its start is kept: the next start is in the trial, though nothing was stored.
            Assert.Equal(xdebugCacheModelTypes.MatchOkPeriodInSerial, Check());
        }

        [Fact]
        public void Within_the_trial_its_end_date_is_answered()
        {
            Store(StartDaysBack(5));
            var cacheModel = new xdebugCacheModel();
            Assert.Equal(xdebugCacheModelTypes.MatchOkPeriodInSerial, Check(cacheModel));
            DateTime end = DateTime.Parse(Conversions.basicconverttodec(cacheModel.compressdata), enUS);
            // Start 5 days back, with about 13 days left, puts the end 18 days after the start.
            // The 0.1-day margin covers the time the test itself takes.
            Assert.InRange((end - DateTime.Now).TotalDays, 12.9, 13.1);
            Assert.False(new TemplateChecker().Needsbackup());
        }

        [Fact]
        public void After_the_trial_it_is_over_even_when_a_later_start_is_stored()
        {
            Store(StartDaysBack(20));
            // 20 days back is past the 18-day period.
            Assert.Equal(xdebugCacheModelTypes.NoKeyFound, Check());
            // The answer sets no limits; the start sets them when the user goes on.
            Assert.False(TemplateChecker.DoISkip());
            // What the app stores at a first start: a start three days back.
            Store(StartDaysBack(3));
            // Storing a fresher start after expiry does not reopen the trial.
            Assert.Equal(xdebugCacheModelTypes.NoKeyFound, Check());
            Assert.True(new TemplateChecker().Needsbackup());
        }

        [Fact]
        public void A_stored_serial_is_refused()
        {
            // Text shaped like a serial is checked as one and doesn't match, so it counts neither
            // as a trial nor as bought.
            Store("ABCD-1234-EFGH-5678");
            Assert.Equal(xdebugCacheModelTypes.NoMatch, Check());
            Assert.True(new TemplateChecker().Needsbackup());
            using (var dataContext = new Model())
            {
                Assert.False(AppUtility.IsBought(dataContext.phpcachesdataelva.ToList()));
            }
        }

        [Fact]
        public void A_missing_settings_database_is_created_with_the_rows_the_start_reads_and_passes_the_upgrader()
        {
            Settings.CurrentUserSqlLiteSettingsDBCheckAndCreate();
            using (var dataContext = new Model())
            {
                // A created database starts with Apache on 8888 and an empty row 1, which reads as
                // a first start.
                Assert.Equal(8888, dataContext.AppSettingsData.Single(a => a.id == 1).apacheport);
                Assert.Null(dataContext.phpcachesdataelva.Single(a => a.id == 1).text);
            }
            var upgrader = new DBVersionUpgrader(Settings.GetDbVersion());
            // Even a freshly created database is below the current version until the upgrader runs
            // once.
            Assert.True(upgrader.DoesNeedUpdate(Model.GetDatabaseFile()));
            Assert.True(upgrader.DoUpdateDb().success);
            Assert.False(upgrader.DoesNeedUpdate(Model.GetDatabaseFile()));
        }
    }
}
