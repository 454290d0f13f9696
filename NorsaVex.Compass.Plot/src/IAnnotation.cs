namespace NorsaVex.Compass.Plot
{
    /// <summary>
    /// An annotation kept with a chart setup.
    /// </summary>
    public interface IAnnotation
    {
    }
}
