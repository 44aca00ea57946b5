using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using zenvevan.Core.Helpers;
using XFExpandableListView.Cells;

namespace zenvevan.Views.ManageTaskUsers
{
    public partial class ManageUsersPage
    {
        private sealed partial class UnassignedGroupHeaderView
        {
            /// <summary>
            /// These are the ancestor objects, searched in order for resources and named
            /// references. A null array makes both lookups throw.
            /// </summary>
            internal object[] parentValues;

            internal object LoadDataTemplate()
            {
                var groupView = new ExpandableGroupView();
                var card = new global::Xamarin.Forms.PancakeView.PancakeView();
                var outerGrid = new Grid();
                var headerGrid = new Grid();
                var addLabel = new Label();
                var addTap = new TapGestureRecognizer();
                var nameLabel = new Label();
                var caret = new Image();

                // The name scope on groupView lets "caret" be found by name within this header.
                var nameScope = new NameScope();
                NameScope.SetNameScope(groupView, nameScope);
                ((INameScope)nameScope).RegisterName("caret", caret);
                if (caret.StyleId == null)
                {
                    caret.StyleId = "caret";
                }

                card.Margin = new Thickness(20, 0, 20, 0);
                card.CornerRadius = new CornerRadius(15, 15, 0, 0);

                outerGrid.Padding = new Thickness(0, 10, 0, 0);
                outerGrid.BackgroundColor = (Color)FindTemplateResource("p_DarkBlue");

                headerGrid.Margin = new Thickness(10, 0, 10, 0);
                headerGrid.BackgroundColor = (Color)FindTemplateResource("p_DarkBlue");
                headerGrid.VerticalOptions = LayoutOptions.FillAndExpand;
                headerGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });
                headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });

                Grid.SetRow(addLabel, 0);
                Grid.SetColumn(addLabel, 0);
                // ProvideValue is called with a null service provider, and the text is fixed when
                // the header is built.
                addLabel.Text = (string)((IMarkupExtension)new TranslateExtension { Text = "lblAdd" }).ProvideValue(null);
                addLabel.TextColor = Color.White;
                addLabel.VerticalTextAlignment = TextAlignment.Center;
                // The command comes from the element named "ContentPage" among the ancestors. If
                // no ancestor has it, the lookup throws KeyNotFoundException while the header is
                // being built.
                addTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.AddGroupCommand", source: FindTemplateReference("ContentPage")));
                addTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                addTap.NumberOfTapsRequired = 1;
                addLabel.GestureRecognizers.Add(addTap);
                headerGrid.Children.Add(addLabel);

                Grid.SetRow(nameLabel, 0);
                Grid.SetColumn(nameLabel, 1);
                nameLabel.HorizontalTextAlignment = TextAlignment.Start;
                nameLabel.LineBreakMode = LineBreakMode.TailTruncation;
                nameLabel.SetBinding(Label.TextProperty, new Binding("GroupsUsers.NameGroup"));
                nameLabel.TextColor = (Color)FindTemplateResource("p_Yellow");
                nameLabel.VerticalOptions = LayoutOptions.Center;
                nameLabel.VerticalTextAlignment = TextAlignment.Center;
                headerGrid.Children.Add(nameLabel);

                Grid.SetRow(caret, 0);
                Grid.SetColumn(caret, 2);
                caret.HeightRequest = 30;
                caret.HorizontalOptions = LayoutOptions.End;
                caret.SetBinding(Image.SourceProperty, new Binding("GroupsUsers.GroupVisible", converter: (IValueConverter)FindTemplateResource("VisiblePanelChecker")));
                caret.VerticalOptions = LayoutOptions.Center;
                caret.WidthRequest = 30;
                headerGrid.Children.Add(caret);

                outerGrid.Children.Add(headerGrid);
                card.Content = outerGrid;
                groupView.Content = card;
                return groupView;
            }

            /// <summary>
            /// The first ancestor that defines the key wins, so a nearer element overrides the
            /// application value. The application resources are only tried after every ancestor
            /// misses.
            /// </summary>
            private object FindTemplateResource(string key)
            {
                foreach (var value in parentValues)
                {
                    if (value is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out var resource))
                    {
                        return resource;
                    }
                }
                if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out var appResource))
                {
                    return appResource;
                }
                throw new KeyNotFoundException("StaticResource not found for key " + key);
            }

            /// <summary>
            /// Values that are not Elements are skipped, and the first non-null match is returned.
            /// </summary>
            private object FindTemplateReference(string name)
            {
                foreach (var value in parentValues)
                {
                    var element = value as Element;
                    var found = element?.FindByName<object>(name);
                    if (found != null)
                    {
                        return found;
                    }
                }
                throw new KeyNotFoundException("Can not find the object referenced by " + name);
            }
        }
    }
}
