namespace Common.Core.Comparison
{
    /// <summary>
    /// Gives the value stored under a key; compare expressions call it with their ValueKey.
    /// </summary>
    public delegate object Transformer(object key);
}
