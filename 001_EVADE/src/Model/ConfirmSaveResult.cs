namespace EVADE.Model
{
    /// <summary>
    /// Answer to a save prompt. Cancel is a third choice besides Yes and No.
    /// </summary>
    enum ConfirmSaveResult
    {
        Yes,
        No,
        Cancel,
        /// <summary>
        /// The answer Yes, read as "save first".
        /// </summary>
        Save = Yes
    }
}
