namespace MAMPCore.Model
{
    using System;

    /// <summary>The outcome of DBVersionUpgrader.DoUpdateDb: success, or the exception that stopped it.</summary>
    public class ComplexResult
    {
        public bool success { get; set; }
        public Exception exception { get; set; }
    }
}
