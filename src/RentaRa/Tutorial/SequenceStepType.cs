namespace RentaRa.Tutorial
{
    /// <summary>
    /// How a tutorial step waits for the user: a click on the highlighted object (with or without
    /// running the step's action), the Next button, an automatic click, the step's own action, or
    /// a video.
    /// </summary>
    public enum SequenceStepType
    {
        ObjectsClicking,
        ObjectClickingNoAction,
        ActionNextButton,
        AutoClickAction,
        DoStepAction,
        ShowVideo
    }
}
