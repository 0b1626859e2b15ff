/*
 * Multi-binding converter that collapses an element when the second value is true or the first is
 * false, and shows it otherwise.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace WelvaVex.UI.Controls {
    public class TextInputToVisibilityConverter : IMultiValueConverter {
		public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture ) {

			if (values[0] is bool && values[1] is bool) {
				bool switchVisibility = !(bool) values[0];
				bool isHintsOnly = (bool) values[1];

				if (isHintsOnly || switchVisibility) return Visibility.Collapsed;
			}


			// Also reached when either value is not a bool, so such input shows the element.
			return Visibility.Visible;
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture ) {
			throw new NotSupportedException();
		}
	}
}
