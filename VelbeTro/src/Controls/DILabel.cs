/*
 * Extends the Xamarin.Forms Label with two boolean bindable properties and two callback slots. The
 * booleans store through GetValue and SetValue, so they take part in data binding, default to
 * false and bind one way. The two Action members are ordinary auto-properties and are not
 * bindable.
 */
using System;
using Xamarin.Forms;

namespace VelbeTro.Controls
{
	public class DILabel : Label
	{
		public static readonly BindableProperty ShouldDisposeProperty = BindableProperty.Create<DILabel, bool>(p => p.ShouldDispose, false, BindingMode.OneWay);
		public static readonly BindableProperty IsStoryPageLabelProperty = BindableProperty.Create<DILabel, bool>(p => p.IsStoryPageLabel, false, BindingMode.OneWay);

		public Action ShowParentalGate { get; set; }

		public Action PostParentalGateAction { get; set; }

		public bool ShouldDispose
		{
			get
			{
				return (bool)GetValue(ShouldDisposeProperty);
			}
			set
			{
				SetValue(ShouldDisposeProperty, value);
			}
		}

		public bool IsStoryPageLabel
		{
			get
			{
				return (bool)GetValue(IsStoryPageLabelProperty);
			}
			set
			{
				SetValue(IsStoryPageLabelProperty, value);
			}
		}
	}
}
