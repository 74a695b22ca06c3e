namespace ValbeVio.SVRecipeExecutor
{
    /// <summary>
    /// The recipe executor's state as CalnoLorCommunicator reports it (as an int) to a status request;
    /// the numbers are this part's own.
    /// </summary>
    public enum CLQAEStatusCode
    {
        CLQ_IDLE = 0,
        CLQ_STITCH_IMAGE,
        CLQ_PROCESS_RECIPE,
        CLQ_DONE,
        CLQ_STOPPED,
    }
}
