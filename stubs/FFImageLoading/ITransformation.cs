// Stands in for FFImageLoading.Work.ITransformation: what a CachedImage's Transformations list holds.
namespace FFImageLoading.Work
{
    public interface ITransformation
    {
    }
}
