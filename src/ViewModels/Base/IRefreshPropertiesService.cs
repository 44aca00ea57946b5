namespace zenvevan.ViewModels.Base
{
    /// <summary>
    /// The namespace is zenvevan.ViewModels.Base, so callers import that, not Core.Services.
    /// </summary>
    public interface IRefreshPropertiesService
    {
        void RefreshProperties();
    }
}
