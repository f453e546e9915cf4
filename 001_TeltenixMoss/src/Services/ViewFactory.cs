/*
 * Builds views for view models from registrations that map each view-model type to one view type.
 * Register fills the map. Each getter creates or takes a view model, then InternalGet instantiates
 * the registered view through its parameterless constructor and sets the view model as its
 * BindingContext.
 */
using Teltenix.Moss.Models;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

[assembly: Xamarin.Forms.Dependency(typeof(Teltenix.Moss.Services.ViewFactory))]
namespace Teltenix.Moss.Services
{
	public class ViewFactory
	{

		/// <summary>
		/// Keyed by the exact view-model type, so a subclass needs its own registration.
		/// </summary>
		Dictionary<Type, Type> _views = new Dictionary<Type, Type>();

		public void Register<TViewModel, TView>()
			where TViewModel : ViewModelExtended
			where TView : VisualElement
		{
			// Dictionary.Add throws ArgumentException if the view-model type is already
			// registered.
			_views.Add(typeof(TViewModel), typeof(TView));
		}

		public Page GetView<TViewModel>() where TViewModel : ViewModelExtended
		{
			var vmType = typeof(TViewModel);
			var viewModel = (ViewModelExtended)Activator.CreateInstance(vmType);
			return InternalGet<Page>(vmType, viewModel);
		}

		public Page GetView<TViewModel>(TViewModel viewModel) where TViewModel : ViewModelExtended
		{
			// Uses the runtime type, so passing a derived view model looks up the derived type's
			// registration.
			var vmType = viewModel.GetType();
			return InternalGet<Page>(vmType, viewModel);
		}

		public TView Get<TView, TViewModel>()
			where TView : VisualElement
			where TViewModel : ViewModelExtended
		{
			var vmType = typeof(TViewModel);
			var viewModel = (ViewModelExtended)Activator.CreateInstance(vmType);
			return InternalGet<TView>(vmType,viewModel);
		}

		public TView Get<TView>(ViewModelExtended viewModel) where TView : VisualElement
		{
			var vmType = viewModel.GetType();
			return InternalGet<TView>(vmType,viewModel);
		}

		public TView GetFromType<TView>(Type vmType) where TView : VisualElement
		{
			// vmType needs a public parameterless constructor, and the created object is passed on
			// without a cast to ViewModelExtended.
			object viewModel = Activator.CreateInstance(vmType);
			return InternalGet<TView>(vmType, viewModel);
		}

		TView InternalGet<TView>(Type vmType,object viewModel) where TView : VisualElement
		{
			// Throws KeyNotFoundException for an unregistered type and InvalidCastException when
			// the registered view is not a TView.
			var view = (TView)Activator.CreateInstance(_views[vmType], null);
			view.BindingContext = viewModel;
			return view;
		}
	}
}
