/*
 * Holds the Prism module and region managers and a shared data model, all passed in through the
 * constructor and exposed as public members.
 */
using Infrastructure.Services;
using Prism.Modularity;
using Prism.Regions;
using System.Windows;

namespace ZENVOFEN.ViewModels
{
    public class ViewEditorViewModel
    {

        #region Fields

        public IModuleManager moduleManager;
        public IRegionManager regionManager;

        #endregion

        // datamodel for moving data between views, holds data
        public IModel data { get; set; }

        /// <summary>
        /// Main navigation constructor.
        /// </summary>
        public ViewEditorViewModel(IModuleManager moduleManager, IRegionManager regionManager, IModel data)
        {
            // The same model instance passed in is kept, so views that share it see the same data.
            this.data = data;

            this.moduleManager = moduleManager;
            this.regionManager = regionManager;
        }


    }
}
