namespace LinkPix
{
    /// <summary>
    /// Each type's name is also its currency in the bank.
    /// </summary>
    public enum PowerupType
    {
        Hint,
    }
}
