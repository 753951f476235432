namespace MAMPCore.Utility
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using MAMPCore.Model;

    /// <summary>
    /// The serial and trial check of the main app's start (App.CheckDataForStartup). Row id 1 of
    /// phpcachesdataelva holds what the app stores: the serial entered, or the trial's start date
    /// (basicconverttoenc of an en-US date). Row id 1 of phpcachesdatael keeps the first start
    /// date, which the app never writes and which, once kept, stays, so storing a later date does
    /// not lengthen the trial. No serial is accepted and no key is made: a stored serial answers
    /// NoMatch, and no answer is MatchOk.
    /// </summary>
    public class xdebugCacheModel
    {
        /// <summary>The trial runs this many days from its start (the app counts the same).</summary>
        public const int TrialDays = 18;

        private static readonly CultureInfo enUS = new CultureInfo("en-US");

        /// <summary>The trial's end date, en-US text encoded with basicconverttoenc.</summary>
        public string compressdata { get; set; }

        /// <summary>
        /// Answers as App.CheckDataForStartup reads them. No trial data: FatalNoStartWarning, and
        /// the trial begins (its start is kept, three days back as the app counts it). A trial in
        /// its period: MatchOkPeriodInSerial, compressdata its end date. A trial over: NoKeyFound.
        /// A stored serial: NoMatch. The answers set no limits: the start sets them when the user
        /// goes on after the trial, and TemplateChecker.Needsbackup when the stored data says so.
        /// </summary>
        public xdebugCacheModelTypes InitDataCache(List<phpcachesdatael> basicdata, List<phpcachesdataelva> internData)
        {
            string stored = internData?.SingleOrDefault(a => a.id == 1)?.text;
            string kept = basicdata?.SingleOrDefault(a => a.id == 1)?.text;
            DateTime? storedStart = ReadDate(stored);
            DateTime? keptStart = ReadDate(kept);
            if ((!string.IsNullOrEmpty(stored) && storedStart == null) || (!string.IsNullOrEmpty(kept) && keptStart == null))
            {
                return xdebugCacheModelTypes.NoMatch;
            }

            // Without dates the trial starts now (three days back, as the app counts); a later date
            // does not lengthen it.
            DateTime start = new[] { storedStart, keptStart, DateTime.Now.AddDays(-3) }.Where(d => d != null).Min().Value;
            if (keptStart == null)
            {
                KeepStart(start);
            }
            DateTime end = start.AddDays(TrialDays);
            compressdata = Conversions.basicconverttoenc(end.ToString(enUS));
            if (storedStart == null && keptStart == null)
            {
                return xdebugCacheModelTypes.FatalNoStartWarning;
            }
            return DateTime.Now > end ? xdebugCacheModelTypes.NoKeyFound : xdebugCacheModelTypes.MatchOkPeriodInSerial;
        }

        /// <summary>A date stored as the app stores it, else null (empty, or a serial).</summary>
        private static DateTime? ReadDate(string text)
        {
            try
            {
                if (!string.IsNullOrEmpty(text) && DateTime.TryParse(Conversions.basicconverttodec(text), enUS, DateTimeStyles.None, out DateTime date))
                {
                    return date;
                }
            }
            catch (FormatException)
            {
            }
            return null;
        }

        private static void KeepStart(DateTime start)
        {
            using (var dataContext = new MAMPCore.Model.Model())
            {
                var row = dataContext.phpcachesdatael.SingleOrDefault(a => a.id == 1);
                if (!string.IsNullOrEmpty(row?.text))
                {
                    // The first start stays, whatever lists the caller passed.
                    return;
                }
                if (row == null)
                {
                    row = new phpcachesdatael { id = 1 };
                    dataContext.phpcachesdatael.Add(row);
                }
                row.text = Conversions.basicconverttoenc(start.ToString(enUS));
                dataContext.SaveChanges();
            }
        }
    }
}
