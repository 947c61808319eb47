namespace DORDEBEX_Core
{
    /// <summary>
    /// Marker: the Autofac module registers every class that carries it as its interfaces.
    /// </summary>
    public interface IDependency
    {
    }
}
