/*
 * Builds in code the row shown for each available voucher on the card page: a grid holding the
 * voucher value, its date, its expiry date and a separator line. LoadDataTemplate creates the
 * views and binds them to the item's VALOR, COD_TIPOVALE, DATA and DATA_VALIDADE properties.
 * Colors and the date style come from FindResource, which searches parentValues before the
 * application resources, so parentValues must be set before loading for the page's own resources
 * to take precedence.
 */
using System;

using Xamarin.Forms;
using RestaurantApp;
using Xamarin.Forms.Xaml;
using System.Runtime.CompilerServices;

namespace GalvaFen.Views
{
    public partial class CardPage : ContentPage
    {
        private sealed partial class AvailableVoucherTemplate
        {
            /// <summary>
            /// The elements whose resources the template looks in first, nearest first.
            /// </summary>
            internal object[] parentValues;

            /// <summary>
            /// Each call builds a new view tree, so every item gets its own controls, and the
            /// bindings resolve against whatever BindingContext the returned grid receives.
            /// </summary>
            internal object LoadDataTemplate()
            {
                // Rows 0 and 1 keep the default star height and share the space left after row 2,
                // which is fixed at one unit for the separator; the two star columns split the
                // width equally.
                var grid = new Grid();
                grid.RowDefinitions.Add(new RowDefinition());
                grid.RowDefinitions.Add(new RowDefinition());
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
                grid.ColumnDefinitions.Add(new ColumnDefinition());
                grid.ColumnDefinitions.Add(new ColumnDefinition());

                // Voucher value: a percentage by default, money for voucher type 1
                var valueLabel = new Label();
                Grid.SetRow(valueLabel, 0);
                Grid.SetColumn(valueLabel, 0);
                valueLabel.FontAttributes = FontAttributes.Bold;
                valueLabel.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
                valueLabel.SetBinding(Label.TextProperty, new Binding("VALOR", BindingMode.OneWay, stringFormat: "{0:c}"));
                valueLabel.TextColor = (Color)FindResource("TextColor");

                var percentSpan = new Span();
                // The "f02" format gives two decimals, so a VALOR of 12.5 reads "12.50 %" once the
                // second span is appended.
                percentSpan.SetBinding(Span.TextProperty, new Binding("VALOR", BindingMode.OneWay, stringFormat: "{0:f02}"));
                var formattedString = new FormattedString();
                formattedString.Spans.Add(percentSpan);
                formattedString.Spans.Add(new Span { Text = " %" });
                valueLabel.FormattedText = formattedString;

                // When COD_TIPOVALE matches "1", the setter applies the currency format "{0:c}" to
                // Label.Text, rendered in the device culture.
                var moneyTrigger = new DataTrigger(typeof(Label))
                {
                    Binding = new Binding("COD_TIPOVALE"),
                    Value = "1"
                };
                moneyTrigger.Setters.Add(new Setter
                {
                    Property = Label.TextProperty,
                    Value = new Binding("VALOR", BindingMode.OneWay, stringFormat: "{0:c}")
                });
                valueLabel.Triggers.Add(moneyTrigger);
                grid.Children.Add(valueLabel);

                var dateLabel = new Label();
                Grid.SetRow(dateLabel, 1);
                Grid.SetColumn(dateLabel, 0);
                dateLabel.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
                dateLabel.SetBinding(Label.TextProperty, new Binding("DATA", BindingMode.OneWay, stringFormat: "{0:d}"));
                // The cast to Style accepts null if the key is missing, but the Color casts above
                // and below need their keys to resolve, because null cannot be unboxed to Color.
                dateLabel.Style = (Style)FindResource("ContentLabelStyle");
                grid.Children.Add(dateLabel);

                var expiryLabel = new Label();
                Grid.SetRow(expiryLabel, 1);
                Grid.SetColumn(expiryLabel, 1);
                expiryLabel.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
                expiryLabel.HorizontalOptions = LayoutOptions.EndAndExpand;
                expiryLabel.HorizontalTextAlignment = TextAlignment.End;
                expiryLabel.FontAttributes = FontAttributes.Bold;
                expiryLabel.SetBinding(Label.TextProperty, new Binding("DATA_VALIDADE", BindingMode.OneWay, stringFormat: "{0:d}"));
                grid.Children.Add(expiryLabel);

                var separator = new BoxView();
                Grid.SetRow(separator, 2);
                Grid.SetColumn(separator, 0);
                Grid.SetColumnSpan(separator, 2);
                separator.HeightRequest = 1.0;
                separator.BackgroundColor = (Color)FindResource("ContentSeparatorColor");
                grid.Children.Add(separator);

                return grid;
            }

            /// <summary>
            /// The first dictionary holding the key wins, so earlier entries in parentValues
            /// override later ones and the application; entries that are not a VisualElement, or
            /// have no Resources, are skipped.
            /// </summary>
            private object FindResource(string key)
            {
                if (parentValues != null)
                {
                    foreach (var parent in parentValues)
                    {
                        if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out var value))
                            return value;
                    }
                }

                object applicationValue = null;
                // With no current Application, no resources, or no matching key, the result is
                // null.
                Application.Current?.Resources?.TryGetValue(key, out applicationValue);
                return applicationValue;
            }
        }
    }
}
