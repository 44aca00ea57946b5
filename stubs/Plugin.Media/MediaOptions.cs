// Stands in for Plugin.Media.Abstractions.PickMediaOptions: the options of a pick (the app passes none).
namespace Plugin.Media.Abstractions
{
    public class PickMediaOptions
    {
    }
}
