// Stands in for the analytics plug-in's logger interface, which GAEmptyLogger implements (nothing calls it through the interface).
public interface IGALogger
{
}
