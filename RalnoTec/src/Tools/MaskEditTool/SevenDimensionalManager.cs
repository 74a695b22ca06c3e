namespace ValbeVio.RalnoTec.Tools.MaskEditTool
{
}
