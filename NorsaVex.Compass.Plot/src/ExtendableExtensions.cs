namespace NorsaVex.Compass.Plot
{
    /// <summary>
    /// Names under which tree elements carry their extensions (ITreeElement.GetExtension).
    /// </summary>
    public static class ExtendableExtensions
    {
        public const string Plot = "plot";
    }
}
