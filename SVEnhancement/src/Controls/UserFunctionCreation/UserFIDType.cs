namespace ValbeVio.SVEnhancement.Controls.UserFunctionCreation
{
    /// <summary>
    /// Kind of a user function parameter. The lower-cased name of a value kind is the key its
    /// parameters are written under in the FID file ("int", "float", "bool", "enum", "image"),
    /// which ExternalOperator reads back into pin types; DLLName, Category and FIDType describe the
    /// function itself.
    /// </summary>
    public enum UserFIDType
    {
        DLLName,
        Category,
        FIDType,
        Image,
        Int,
        Float,
        Bool,
        Enum,
    }
}
