// Stands in for the phone's navigation (the platform behind Application.NavigationProxy): a plain
// and a modal page stack; the covered page gets Disappearing and the new top page Appearing.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace FormsHost
{
	/// <summary>Page stacks of the phone.</summary>
	public class PhoneNavigation : INavigation
	{
		readonly Application app;
		readonly List<Page> stack = new List<Page>();
		readonly List<Page> modals = new List<Page>();
		bool appearing;

		/// <summary>Run as a page is shown, before it appears (when the phone builds its renderers).</summary>
		public Action<Page> Showing { get; set; }

		public PhoneNavigation(Application app)
		{
			this.app = app;
		}

		/// <summary>The page on screen.</summary>
		public Page Top => modals.LastOrDefault() ?? stack.LastOrDefault() ?? app.MainPage;

		public IReadOnlyList<Page> ModalStack => modals;

		public IReadOnlyList<Page> NavigationStack => stack;

		/// <summary>Shows the first page, on the main-thread queue as a phone does after its first layout.</summary>
		public void Start()
		{
			Device.BeginInvokeOnMainThread(() => Appear(Top));
		}

		/// <summary>Changes the stacks and sends Disappearing/Appearing; work started while a page appears is queued.</summary>
		Task Change(Action change)
		{
			if (appearing || Device.IsInvokeRequired)
			{
				Device.BeginInvokeOnMainThread(() => Change(change));
				return Task.CompletedTask;
			}
			var covered = Top;
			change();
			if (Top != covered)
			{
				covered.SendDisappearing();
				Appear(Top);
			}
			return Task.CompletedTask;
		}

		void Appear(Page page)
		{
			var proxy = (NavigationProxy)page.Navigation;
			if (proxy.Inner == null)
				proxy.Inner = app.NavigationProxy;
			Showing?.Invoke(page);
			appearing = true;
			try
			{
				page.SendAppearing();
			}
			finally
			{
				appearing = false;
			}
		}

		public void InsertPageBefore(Page page, Page before)
		{
			stack.Insert(stack.IndexOf(before), page);
		}

		public void RemovePage(Page page)
		{
			stack.Remove(page);
		}

		public Task PushAsync(Page page)
		{
			return Change(() => stack.Add(page));
		}

		public Task PushAsync(Page page, bool animated)
		{
			return PushAsync(page);
		}

		public Task<Page> PopAsync()
		{
			var page = stack.LastOrDefault();
			Change(() => stack.Remove(page));
			return Task.FromResult(page);
		}

		public Task<Page> PopAsync(bool animated)
		{
			return PopAsync();
		}

		public Task PopToRootAsync()
		{
			return Change(() => stack.Clear());
		}

		public Task PopToRootAsync(bool animated)
		{
			return PopToRootAsync();
		}

		public Task PushModalAsync(Page page)
		{
			return Change(() => modals.Add(page));
		}

		public Task PushModalAsync(Page page, bool animated)
		{
			return PushModalAsync(page);
		}

		public Task<Page> PopModalAsync()
		{
			var page = modals.LastOrDefault();
			Change(() => modals.Remove(page));
			return Task.FromResult(page);
		}

		public Task<Page> PopModalAsync(bool animated)
		{
			return PopModalAsync();
		}
	}
}
