/*
 * Displays a Division hierarchy as a flat, indented list of rows built in code inside treeOptions,
 * where expanding a node inserts rows for its children. Once the view model reports it is
 * initialized, Init rebuilds the list from the root division and expands one level. Tapping a
 * row's icon expands or collapses that node, and tapping a selectable row sends its Division to
 * the view model's SelectDivision command. A row is tied back to its Division only by the Id
 * stored as CommandParameter on its gesture recognizers, and each Division's Selected flag is used
 * here to mean "expanded".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Alrerel.Models;
using Alrerel.UI.Controls;
using Alrerel.UI.Pages;
using ReactiveUI;
using ReactiveUI.XamForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alrerel.Notifications
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationDivisionPage : BasePage<NotificationDivisionViewModel>
    {
        public NotificationDivisionPage()
        {
            InitializeComponent();
        }

        protected override void SetupBindings(CompositeDisposable compositeDisposable)
        {
            this.Bind(ViewModel, x => x.IsLoading, x => x.indicator.IsRunning).DisposeWith(compositeDisposable);
            // Loading starts only for a view model that is not yet initialized, so binding to an
            // already loaded view model does not fetch again.
            this.WhenAnyValue(x => x.ViewModel).Where(x => x != null && !x.Initialized).SelectMany(x =>
                    x.LoadItemsCommand.Execute()).Subscribe()
                .DisposeWith(compositeDisposable);

            // Init builds views, so it is moved to the main thread; it runs each time Initialized
            // turns true.
            this.WhenAnyValue(x => x.ViewModel.Initialized).Where(x => x).ObserveOn(RxApp.MainThreadScheduler).Subscribe(x =>
            {
                Init();
            }).DisposeWith(compositeDisposable);
        }

        private void Init()
        {
            // Show top level
            treeOptions.Children.Clear();
            treeOptions.Children.Add(CreateNewBranch(ViewModel.DivisionViewModel.Division));
            // This must follow CreateNewBranch, which resets Selected to false, so the root counts
            // as expanded and matches its red remove icon.
            ViewModel.DivisionViewModel.Division.Selected = true;
            TreeOptionExpanded(ViewModel.DivisionViewModel.Division.Id);
        }

        /// <summary>
        /// Reloading then calling Init rebuilds the list from scratch, so every branch the user
        /// opened collapses back to the first level.
        /// </summary>
        public override async void OnRefresh()
        {
            base.OnRefresh();
            await ViewModel.LoadItemsCommand.Execute();
            Init();
        }

        private void TreeOptionExpanded(string param)
        {
            // The Division is found by walking the tree from the root, since rows keep only its
            // Id.
            var selectedOption = FindTreeNode(ViewModel.DivisionViewModel.Division, param);

            // Children are sorted in descending order because each one is inserted at the same
            // index right after the parent row, which reverses them: with children B and A, B goes
            // in first, then A is inserted above it, so the rows read A, B.
            selectedOption.Children.Sort((x, y) => string.Compare(y.Description, x.Description, StringComparison.CurrentCulture));

            foreach (var childItem in selectedOption.Children)
            {
                var indexToAdd = 1;

                foreach (var child in treeOptions.Children)
                {
                    // The last recognizer of every row carries the Id, because CreateNewBranch
                    // adds the icon gesture first and the optional selection gesture after it, and
                    // both carry the same Id.
                    var childParam = (string) ((TapGestureRecognizer) child.GestureRecognizers.Last()).CommandParameter;

                    if (selectedOption.Id == childParam)
                    {
                        indexToAdd = treeOptions.Children.IndexOf(child) + 1;
                    }
                }

                treeOptions.Children.Insert(indexToAdd, CreateNewBranch(childItem));
            }
        }

        public void OptionSelected(string param)
        {
            var selectedOption = FindTreeNode(ViewModel.DivisionViewModel.Division, param);
            ViewModel.SelectDivision.Execute(selectedOption).Subscribe();
        }

        /// <summary>
        /// Returns the depth at which division is a direct child of some node under parent,
        /// counting from the given depth, with true; on no match it returns -1 and false. Called
        /// with 2 from the root, a child of the root gets 2 and a grandchild 3.
        /// </summary>
        private Tuple<int, bool> GetNodeDepth(Division division, Division parent, int depth)
        {
            if (parent.Children.Contains(division))
            {
                return new Tuple<int, bool>(depth, true);
            }

            foreach (var child in parent.Children)
            {
                var childDepth = GetNodeDepth(division, child, depth + 1);
                if (childDepth.Item2)
                {
                    return childDepth;
                }
            }

            return new Tuple<int, bool>(-1, false);
        }

        /// <summary>
        /// Depth-first search that returns the first node whose Id equals param, checking parent
        /// itself first, or null when nothing matches or parent is null.
        /// </summary>
        private Division FindTreeNode(Division parent, string param)
        {
            if (parent != null)
            {
                if (parent.Id == param)
                {
                    return parent;
                }
                
                if (parent.Children == null) return null;
                {
                    foreach (var child in parent.Children)
                    {
                        if (child.Id == param)
                        {
                            return child;
                        }
                        
                        var finder = FindTreeNode(child, param);
                        if (finder != null)
                        {
                            return finder;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Appends every descendant of parent to children in depth-first order, each child followed
        /// by its own subtree, and returns the same list; a null parent returns null.
        /// </summary>
        private List<Division> GetChildrenAndSubChildren(List<Division> children, Division parent)
        {
            if (parent != null)
            {
                foreach (var child in parent.Children)
                {
                    children.Add(child);
                    GetChildrenAndSubChildren(children, child);
                }
                return children;
            }
            return null;
        }
        
        /// <summary>
        /// Builds one row: a 24-wide icon column that expands or collapses the node and a label
        /// column that selects it when the Division is selectable.
        /// </summary>
        private Grid CreateNewBranch(Division Division)
        {
            var result = new Grid {ColumnSpacing = 7};
            result.ColumnDefinitions.Add(new ColumnDefinition {Width = 24});
            result.ColumnDefinitions.Add(new ColumnDefinition {Width = GridLength.Star});

            if (Division.Id == ViewModel.DivisionViewModel.Division.Id)
            {
                result.Padding = new Thickness(15, 10, 15, 0);
            }
            else
            {
                // Indentation is 20 per level: a child of the root gets depth 2 and a left padding
                // of 40, a grandchild 60, while the root itself keeps 15.
                var depth = GetNodeDepth(Division, ViewModel.DivisionViewModel.Division, 2);
                result.Padding = new Thickness(depth.Item1 * 20, 10, 15, 0);
            }

            // Every new row starts collapsed, so a branch that is reopened shows its children
            // collapsed as well.
            Division.Selected = false;

            var selectedGesture = new TapGestureRecognizer
            {
                CommandParameter = Division.Id
            };
            
            selectedGesture.Tapped += (sender, e) => { OptionSelected(((TappedEventArgs)e).Parameter.ToString()); };

            var iconGesture = new TapGestureRecognizer
            {
                CommandParameter = Division.Id
            };
            
            result.GestureRecognizers.Add(iconGesture);

            // Create text items
            var label = new Label
            {
                Style = (Style) Application.Current.Resources["MediumText"],
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Text = Division.Description
            };

            if (Division.Selectable.GetValueOrDefault())
            {
                result.GestureRecognizers.Add(selectedGesture);
            }
            else
            {
                // Rows that cannot be selected get no selection gesture and are greyed out
                // instead.
                label.TextColor = (Color) Application.Current.Resources["LightGrey"];
            }

            // Create icons
            var dropDownGesture = new TapGestureRecognizer
            {
                CommandParameter = Division.Id
            };
            
            // Only the root starts with the remove icon, since Init expands it right after
            // creating its row.
            var dropDownIcon = new CustomImage
            {
                Source = Division.Id == ViewModel.DivisionViewModel.Division.Id ? "ic_remove_white" : "ic_add_white",
                TintColor = Division.Id == ViewModel.DivisionViewModel.Division.Id ? Color.Red : (Color) Application.Current.Resources["PrimaryColor"],
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 28
            };
            
            dropDownGesture.Tapped += (sender, e) =>
             {
                 // Selected acts as the expanded flag: when it is false, the tap expands the node.
                 if (!Division.Selected)
                 {
                     Division.Selected = true;
                     TreeOptionExpanded(((TappedEventArgs)e).Parameter.ToString());
                     // The icon change is queued on the main thread, after the child rows have
                     // already been inserted.
                     Device.BeginInvokeOnMainThread(() =>
                     {
                         dropDownIcon.Source ="ic_remove_white";
                         dropDownIcon.TintColor = Color.Red;
                     });
                     
                 }
                 else
                 {
                     Division.Selected = false;

                     Device.BeginInvokeOnMainThread(() =>
                     {
                         dropDownIcon.Source = "ic_add_white";
                         dropDownIcon.TintColor =  (Color) Application.Current.Resources["PrimaryColor"];
                     });

                     // Collapsing removes the rows of all descendants, not only direct children,
                     // so rows of branches opened further down go away too.
                     var nodeSelected = FindTreeNode(ViewModel.DivisionViewModel.Division, ((TappedEventArgs)e).Parameter.ToString());
                     var nodes = new List<Division>();
                     nodes = GetChildrenAndSubChildren(nodes, nodeSelected);

                     var childViews = new List<View>();

                     // Rows are first gathered into childViews and removed in a second loop, so
                     // treeOptions.Children is not changed while it is being enumerated.
                     foreach (var node in nodes)
                     {
                         foreach (var child in treeOptions.Children)
                         {
                             var childParam = (string) ((TapGestureRecognizer) child.GestureRecognizers.Last()).CommandParameter;
                             if (node.Id == childParam)
                             {
                                 childViews.Add(child);
                             }
                         }
                     }

                     foreach (var child in childViews)
                     {
                         if (treeOptions.Children.Contains(child))
                         {
                             treeOptions.Children.Remove(child);
                         }
                     }
                 }
             };
            
            dropDownIcon.GestureRecognizers.Add(dropDownGesture);
            // Leaves with no children show no icon, so they cannot be expanded.
            dropDownIcon.IsVisible = Division.Children.Count > 0;
            
            result.Children.Add(dropDownIcon);
            Grid.SetColumn(dropDownIcon, 0);
            result.Children.Add(label);
            Grid.SetColumn(label, 1);
            
            return result;
        }
    }
}
