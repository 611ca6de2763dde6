namespace Agilent.B1500.MdmFileConversion.Common
{
    /// <summary>
    /// Log of the conversion, handed in by the caller.
    /// </summary>
    public interface ILogging
    {
        /// <summary>
        /// Receives follow-up notes, such as which name is used in place of a missing one.
        /// </summary>
        void AppendText(string text);

        /// <summary>
        /// Receives the coded warnings of conversions that still go on.
        /// </summary>
        void AppendWarningText(string text);
    }
}
