/*
 * A Prism-hosted window that receives its container, region manager and event aggregator by
 * injection, resolves the shared IModel service, hands the aggregator to it, and then asks the
 * region manager to navigate the region named "AnotherRegion2" to the view registered as
 * "ViewPorts".
 */
using Prism.Events;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using System;
using System.Windows;
using System.Windows.Controls;

namespace MAMPPRO.Views;

/// <summary>
/// Interaction logic for TestNewRegion.xaml
/// </summary>
public partial class TestNewRegion : Window
{
	private IContainerExtension container;
	private IModuleManager? moduleManager;
	private IRegionManager? regionManager;
	private Infrastructure.Services.IModel? data;
	private IEventAggregator? eventAggregator;

	public TestNewRegion(IContainerExtension container, IRegionManager regionManager, IEventAggregator ea)
	{
		InitializeComponent();
		this.container = container;
		this.regionManager = regionManager;
		this.eventAggregator = ea;

		data = container.Resolve<Infrastructure.Services.IModel>();
		data.eventAggregator = ea;

		regionManager.RequestNavigate("AnotherRegion2", new Uri("ViewPorts", UriKind.Relative));
	}

	protected override void OnContentRendered(EventArgs e)
	{
		base.OnContentRendered(e);
	}
}
