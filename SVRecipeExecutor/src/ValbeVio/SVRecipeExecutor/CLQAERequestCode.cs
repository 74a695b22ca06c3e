namespace ValbeVio.SVRecipeExecutor
{
    /// <summary>
    /// Requests the CalnoLor automation engine posts to the recipe executor (written from
    /// CalnoLorCommunicator, which receives them as ints); the numbers are this part's own.
    /// </summary>
    public enum CLQAERequestCode
    {
        CLQ_REQ_POST_CHECKLIC = 1,
        CLQ_REQ_POST_STATUS,
        CLQ_REQ_POST_STITCH_IMAGE,
        CLQ_REQ_POST_LOAD_RECIPE,
        CLQ_REQ_POST_PROCESS,
        CLQ_REQ_POST_STOP_PROCESS,
        CLQ_REQ_POST_CLOSE_APP,
    }
}
