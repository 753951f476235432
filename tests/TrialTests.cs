using System;
using System.Globalization;
using System.IO;
using System.Linq;
using MAMPCore.Model;
using MAMPCore.Utility;
using Xunit;

namespace Suite.Tests
{
    public class TrialTests
    {
        public TrialTests()
        {
            AppDomain.CurrentDomain.SetData("DataDirectory", Path.Combine(Path.GetTempPath(), "trial-" + Guid.NewGuid().ToString("N")) + "/");
            TemplateChecker.SetDataForList = null;
        }

        private static xdebugCacheModelTypes Check()
        {
            using (var dataContext = new Model())
            {
                return new xdebugCacheModel().InitDataCache(dataContext.phpcachesdatael.ToList(), dataContext.phpcachesdataelva.ToList());
            }
        }

        private static void Store(string text)
        {
            using (var dataContext = new Model())
            {
                dataContext.phpcachesdataelva.Add(new phpcachesdataelva { id = 1, text = text });
                dataContext.SaveChanges();
            }
        }

        [Fact]
        public void A_first_start_begins_the_trial_and_keeps_its_limits()
        {
            Assert.Equal(xdebugCacheModelTypes.NoKeyFound, Check());
            Assert.True(TemplateChecker.DoISkip());
            // The start is kept: a later start is still in the trial.
            Assert.Equal(xdebugCacheModelTypes.NoKeyFound, Check());
        }

        [Fact]
        public void An_expired_trial_is_refused_even_when_a_later_start_is_stored()
        {
            Store(Conversions.basicconverttoenc(DateTime.Now.AddDays(-19).ToString(new CultureInfo("en-US"))));
            Assert.Equal(xdebugCacheModelTypes.FatalNoStartWarning, Check());
            using (var dataContext = new Model())
            {
                // What the app stores when the user continues: a start three days back.
                dataContext.phpcachesdataelva.Single(a => a.id == 1).text = Conversions.basicconverttoenc(DateTime.Now.AddDays(-3).ToString(new CultureInfo("en-US")));
                dataContext.SaveChanges();
            }
            Assert.Equal(xdebugCacheModelTypes.FatalNoStartWarning, Check());
        }

        [Fact]
        public void A_stored_serial_is_refused()
        {
            Store("ABCD-1234-EFGH-5678");
            Assert.Equal(xdebugCacheModelTypes.NoMatch, Check());
            Assert.True(new TemplateChecker().Needsbackup());
            Assert.False(AppUtility.IsBought(new System.Collections.Generic.List<phpcachesdataelva> { new phpcachesdataelva { id = 1, text = "ABCD-1234-EFGH-5678" } }));
        }
    }
}
