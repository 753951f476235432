using Prism.Events;

namespace Infrastructure.Services
{
    /// <summary>
    /// The settings data the views share; the modules get it from the container.
    /// </summary>
    public interface IModel
    {
        IEventAggregator eventAggregator { get; set; }

        int memcachePort { get; set; }
    }
}
