/*
 * Holds the shared model given at construction so a hosts overview view can bind to it.
 */
using Infrastructure.Services;
using Prism.Commands;
using Prism.Mvvm;

namespace ZENVOFEN.ViewModels
{
    public class HostsOverviewViewModel : BindableBase
    {
        public IModel data { get; set; }

        public HostsOverviewViewModel(IModel data)
        {
            this.data = data;
        }
    }
}
