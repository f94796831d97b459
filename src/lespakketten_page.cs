/*
 * Builds a swipeable carousel with one overview page for each lesson package stored in the local
 * Realm database. The outer page loads every package once and gives each child page the same list
 * plus a reference back to itself. Each child page builds a collapsible menu of all packages;
 * tapping an entry calls back into the carousel to switch pages by index. Below the menu, each
 * page shows a header with settings and menu buttons, the package's title and info, and a tappable
 * list of its lessons that opens a lesson page modally. The carousel page order and the menu entry
 * order both come from the same list, so an entry's index is also its page index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Realms;
using Xamarin.Forms;

namespace TeltaRen
{
    public class lespakketten_page : CarouselPage
    {
        /// <summary>
        /// Holds every package read from Realm, in query order; that order decides both the
        /// carousel page order and each menu's entry order.
        /// </summary>
        List<Lespakket> lespakketten = new List<Lespakket>();

        enum Orientation { landscape, portrait };


        /// <summary>
        /// Last size handed to this page by the layout system, updated on each allocation.
        /// </summary>
        double width, height;  

        public lespakketten_page()
        {
            // Any exception while loading or building pages is only logged, leaving the carousel
            // with whatever children were added before the failure.
            try
            {
                NavigationPage.SetHasNavigationBar(this, false);

                // define data
                Realm realm = Realm.GetInstance();
                // Materialises the query into a list so it can be indexed and passed to every
                // child page.
                lespakketten = realm.All<Lespakket>().ToList();

                // Reads index 0, so with no stored packages this throws, the catch logs it, and no
                // pages are added.
                Console.WriteLine("lespakketten " + lespakketten[0].titel);
                // One child page per package, added in list order, so package i ends up at
                // Children[i].
                lespakketten.ForEach(lp =>
                {
                    // Each page gets the shared full list (for its menu) and this carousel (so its
                    // menu can call ActivateLespakket).
                    Children.Add(new lespakket_overview_page(lp, this, lespakketten));
                });
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// Switches the carousel to the child at the given index. It relies on Children matching
        /// lespakketten order. An index outside Children throws.
        /// </summary>
        public void ActivateLespakket(int indexOfCarouselPage)
        {
            CurrentPage = Children[indexOfCarouselPage];
        }

        

        /// <summary>
        /// Calls the base first so the normal layout still runs, then records the allocated size.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            this.width = width;
            this.height = height;
        }



        /// <summary>
        /// Overview page for one package, with a slide-down menu listing all packages.
        /// </summary>
        public class lespakket_overview_page: ContentPage
        {
            List<Lespakket> _lespakketten;
            Lespakket _lespakket;
            /// <summary>
            /// Lessons of this package, fetched once in the constructor through
            /// SyncObject.GetLessen using the package id.
            /// </summary>
            List<Les> _lessen;

            /// <summary>
            /// Transparent buttons placed over icon images in the header grids so the whole 60x42
            /// area takes taps while the icon stays visible.
            /// </summary>
            CustomButton btn_settings = new CustomButton { BackgroundColor = Color.FromRgba(0,0,0,0), HorizontalOptions = LayoutOptions.StartAndExpand, WidthRequest = 60, HeightRequest = 42 };
            CustomButton btn_menu = new CustomButton { BackgroundColor = Color.FromRgba(0,0,0,0), HorizontalOptions = LayoutOptions.StartAndExpand, WidthRequest = 60, HeightRequest = 42 };




            /// <summary>
            /// Builds the menu first, because the menu buttons' handlers need the menu to animate
            /// it. Then it builds the header, body and footer and stacks the menu above them.
            /// </summary>
            public lespakket_overview_page(Lespakket lespakket, lespakketten_page parent, List<Lespakket> lespakketten) 
            {
                _lespakketten = lespakketten;
                _lespakket = lespakket;
                _lessen = SyncObject.GetLessen(_lespakket.id);

                // HeightRequest 0 keeps the menu collapsed at start; the toggle and entry handlers
                // animate this value.
                StackLayout menu = new StackLayout
                {
                    BackgroundColor = MELNEMEX.COLOR(44, 124, 163),
                    HeightRequest = 0,
                    Padding = 0
                };

                ScrollView menuScrollView = new ScrollView()
                {
                    HeightRequest = 200
                };
                // Clipping hides the menu's children while its height is below their size,
                // including fully collapsed at 0.
                menu.IsClippedToBounds = true;

                StackLayout menuLinks = new StackLayout()
                {
                    Spacing = 10,
                };
                menuLinks.IsClippedToBounds = true;


                // Adds one button and one thin divider per package, so menuLinks gets two children
                // for each package.
                for (int i = 0; i < _lespakketten.Count; i++)
                {
                    // Copies the loop variable because a C# for-loop variable is shared across
                    // iterations. Capturing i directly would make every handler see its final
                    // value, _lespakketten.Count, which is out of range for Children.
                    int x = i;
                    var btn = new CustomButton
                    {
                        Text = _lespakketten[i].titel,
                        BackgroundColor = Color.FromRgba(0, 0, 0, 0),
                        TextColor = Color.White,
                        HorizontalOptions = LayoutOptions.Fill,
                        HeightRequest = 30
                    };

                    

                    // Switches the carousel first, then collapses this page's menu.
                    btn.Clicked += delegate 
                    {
                        parent.ActivateLespakket(x);

                        // close menu
                        Action<double> menuControl = d =>
                        {

                            menu.HeightRequest = d;
                        };

                        // Animates from the menu's current rendered height down to 0 with a 16 ms
                        // step over 300 ms. It uses the same handle name as the toggle animation.
                        var animation = new Animation(menuControl, menu.Height, 0, Easing.CubicInOut);
                        animation.Commit(menu, "BarGraph", 16, 300);
                    };

                    menuLinks.Children.Add
                    (
                        new StackLayout
                        {
                            Children =
                            {
                                btn
                            },
                            Padding = new Thickness(20, 10),
                        }
                    );

                    menuLinks.Children.Add
                    (
                        new BoxView
                        {
                            BackgroundColor = MELNEMEX.COLOR(255, 255, 255, 0.2),
                            HeightRequest = 1,
                            HorizontalOptions = LayoutOptions.Fill,
                        }
                    );
                }

                // The scroll view is fixed at 200 high, so a long package list scrolls inside the
                // menu instead of stretching it.
                menuScrollView.Content = menuLinks;

                menu.Children.Add(new StackLayout
                {
                    Children =
                    {
                        new Label()
                        {
                            // Menu title; its top padding varies by device through
                            // App.DeviceValue.
                            Text = MELNEMEX.LOC("curricula"),
                            FontSize = 16,
                            HorizontalTextAlignment = TextAlignment.Center,
                            VerticalTextAlignment = TextAlignment.Center,
                            TextColor = Color.White,
                            VerticalOptions = LayoutOptions.Start,
                            HorizontalOptions = LayoutOptions.CenterAndExpand

                        }
                    },
                    Padding = new Thickness(20, App.DeviceValue(34, 20), 20, 10)
                });

                menu.Children.Add(
                    new BoxView
                    {
                        BackgroundColor = MELNEMEX.COLOR(255, 255, 255, 0.2),
                        HeightRequest = 1,
                        HorizontalOptions = LayoutOptions.Fill,
                    }
                );

                // Menu order is title block, divider, then the scrollable list of packages.
                menu.Children.Add(menuScrollView);


                btn_settings.Clicked += async delegate
                {
                    // Shows settings as a modal page above the carousel.
                    await Navigation.PushModalAsync(new settings_page());
                };

                // Treats the menu as open when its rendered height exceeds 50. For example, at
                // height 0 it animates 0 to 600, and at 600 it animates 600 to 0. A partly open
                // menu of 30 counts as closed and restarts from 0.
                btn_menu.Clicked += delegate
                {
                    var toggleMenu = menu.Height > 50 ? 0 : 600;

                    var animation = new Animation(
                       f => menu.HeightRequest = f,
                       menu.Height > 50 ? menu.Height : 0,
                       toggleMenu,
                       Easing.CubicInOut);
                    animation.Commit(menu, "BarGraph", 16, 300);
                };



                // Vertical page body: fixed header, scrollable package content, then the shared
                // footer at the bottom.
                StackLayout contentLayout = new StackLayout
                {
                    Spacing = 0,
                    Padding = 0,
                    Orientation = StackOrientation.Vertical,
                    Children =
                    {
                        lespakketten_header(),
                        new ScrollView
                        {
                            Orientation = ScrollOrientation.Vertical,
                            IsClippedToBounds = true,
                            BackgroundColor = MELNEMEX.COLOR(57, 151, 198, 50),
                            Content = new StackLayout
                            {
                                BackgroundColor = MELNEMEX.COLOR(236, 236, 237),
                                Orientation = StackOrientation.Vertical,
                                Spacing = 0,
                                Children =
                                {
                                    new NotificationOfflineRead(),
                                    lespakket_overview_page_header(_lespakket),
                                    MELNEMEX.CATEGORY(MELNEMEX.LOC("aboutcurriculum")),
                                    new StackLayout
                                    {
                                        Orientation = StackOrientation.Vertical,
                                        Padding = 20,
                                        Spacing = 12,
                                        BackgroundColor = Color.White,
                                        Children =
                                        {
                                            new Label { FormattedText = MELNEMEX.FormatText( _lespakket.info ) }
                                        }
                                    },
                                    MELNEMEX.DIVIDER(),
                                    MELNEMEX.CATEGORY(MELNEMEX.LOC("lessonplans")),
                                    new StackLayout
                                    {
                                        HorizontalOptions = LayoutOptions.FillAndExpand,
                                        Children =
                                        {
                                            CreateLessenList(_lessen)
                                        }
                                    }
                                }
                            }
                        },
                        MELNEMEX.FOOTER()

                    }
                };


                // The menu sits above the body in the same stack, so expanding it pushes the body
                // down rather than overlaying it.
                Content = new StackLayout
                {
                    Spacing = 0,
                    Children =
                    {
                        menu,
                        contentLayout
                    }
                };
            }

            /// <summary>
            /// Places the btn_settings and btn_menu fields into the layout, so it can be used only
            /// once per page: a view can have only one parent.
            /// </summary>
            public StackLayout lespakketten_header()
            {
                // Height differs by device through App.DeviceValue, with a separate minimum
                // height.
                return new StackLayout
                {
                    BackgroundColor = MELNEMEX.txt_lightblue,
                    Orientation = StackOrientation.Vertical,
                    HeightRequest = App.DeviceValue(85, 45),
                    MinimumHeightRequest = App.DeviceValue(85, 85),
                    Spacing = 0,
                    Padding = 0,
                    Children =
                    {
                        new StackLayout
                        {
                            // Horizontal row: settings icon on the left, centred title, menu icon
                            // on the right.
                            Spacing = 30,
                            Orientation = StackOrientation.Horizontal,
                            Padding = new Thickness(14, App.DeviceValue(34, 14), 14, 14),
                            Children =
                            {
                                new Grid()
                                {
                                    // Image and button share the grid's single cell, so the
                                    // transparent button is drawn over the image and receives its
                                    // taps.
                                    Children = {
                                        new Image()
                                        {
                                            Source = ImageSource.FromResource("melnemex.icon.settings.png"),
                                            Aspect = Aspect.AspectFit,
                                            HorizontalOptions = LayoutOptions.StartAndExpand
                                        },
                                        btn_settings,
                                    },
                                    WidthRequest = 60,
                                    HeightRequest = 42,
                                    HorizontalOptions = LayoutOptions.Start
                                },
                                new Label
                                {
                                    Text = MELNEMEX.LOC("curriculum"),
                                    FontSize = 16,
                                    HeightRequest = 44,
                                    HorizontalTextAlignment = TextAlignment.Center,
                                    VerticalTextAlignment = TextAlignment.Center,
                                    TextColor = Color.White,
                                    HorizontalOptions = LayoutOptions.CenterAndExpand
                                },
                                new Grid
                                {
                                    Children = {
                                        new Image()
                                        {
                                            // This image sets no Source, so only btn_menu above it
                                            // responds to taps here.
                                            Aspect = Aspect.AspectFit,
                                            HorizontalOptions = LayoutOptions.EndAndExpand  
                                        },
                                        btn_menu,
                                    },
                                    WidthRequest = 60,
                                    HeightRequest = 42,
                                    HorizontalOptions = LayoutOptions.End
                                }
                            }
                        },
                        new BoxView
                        {
                            BackgroundColor = MELNEMEX.COLOR(255, 255, 255, 0.2),
                            HeightRequest = 1,
                            HorizontalOptions = LayoutOptions.Fill,
                        }
                    }
                };
            }

            /// <summary>
            /// Coloured block showing the given package's title, centred in an 80-high label.
            /// </summary>
            public StackLayout lespakket_overview_page_header(Lespakket lespakket)
            {
                return new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    Padding = 10,
                    BackgroundColor = MELNEMEX.txt_lightblue,
                    Children =
                    {
                        new Label
                        {
                            HeightRequest = 80,
                            TextColor = Color.White,
                            VerticalTextAlignment = TextAlignment.Center,
                            HorizontalOptions = LayoutOptions.CenterAndExpand,
                            HorizontalTextAlignment = TextAlignment.Center,
                            Text = lespakket.titel
                        }
                    }
                };
                }

                /// <summary>
                /// Builds a list of the given lessons with one LesListCell per item. Tapping a row
                /// opens that lesson's description page modally.
                /// </summary>
                public ListView CreateLessenList(List<Les> lessen)
                {
                    // The zero-height label header and hidden separators give a plain list. Each
                    // cell draws its own bottom line instead.
                    ListView lesListView = new ListView
                    {
                        Header = new Label
                        {
                            HeightRequest = 0
                        },
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        RowHeight = 86,
                        SeparatorVisibility = SeparatorVisibility.None,
                        BackgroundColor = Color.White,
                        VerticalOptions = LayoutOptions.Start,
                        ItemsSource = lessen,
                        ItemTemplate = new DataTemplate(typeof(LesListCell))
                    };

                    // Set the event handler.
                    lesListView.ItemTapped += async (sender, e) =>
                    {
                        // The tapped item is expected to be a Les, since ItemsSource is the lesson
                        // list.
                        var selected = e.Item as Les;
                        // Clearing the selection stops the row from staying highlighted and lets
                        // the same row be tapped again.
                        lesListView.SelectedItem = null;
                        // Opens les_page for this lesson id, starting on its description content.
                        await Navigation.PushModalAsync(new les_page(selected.id, Les_page_content.beschrijving));
                    };

                    return lesListView;
                }

            /// <summary>
            /// Row template for one Les. Its labels bind by property name against the cell's
            /// BindingContext, which the ListView sets to each item.
            /// </summary>
            private class LesListCell : ViewCell
            {
                public LesListCell()
                {
                    Label lesnaam = new Label() { TextColor = MELNEMEX.COLOR(112, 111, 111) };
                    // Shows the lesson's titel property.
                    lesnaam.SetBinding(Label.TextProperty, "titel");

                    Label lesnummerLabel = new Label();
                    lesnummerLabel.SetBinding(Label.TextProperty, "id");
                    int.TryParse(lesnummerLabel.Text, out int lesnummer);

                    Label lesvakkenLabel = new Label
                    {
                        TextColor = MELNEMEX.txt_lightblue,
                        FontSize = 10,
                        FontAttributes = FontAttributes.Bold,
                        HorizontalOptions = LayoutOptions.Start,
                        LineBreakMode = LineBreakMode.CharacterWrap
                    };
                    // Subject text from vakken_label. Character wrapping lets long values break
                    // anywhere instead of only at spaces.
                    lesvakkenLabel.SetBinding(Label.TextProperty, "vakken_label");
                   
                    // Right-aligned arrow showing that the row opens a page.
                    Image lespijl = new Image
                    {
                        HorizontalOptions = LayoutOptions.End,
                        Source = ImageSource.FromResource("melnemex.icon.arrow_right_dark.png"),
                        Aspect = Aspect.AspectFit
                    };

                    // Row layout: text column and arrow in a padded horizontal stack, followed by
                    // a 1-high line as the row separator.
                    View = new StackLayout
                    {
                        Children =
                        {
                            new StackLayout {
                                Orientation = StackOrientation.Horizontal,
                                Padding = 20,
                                Children = {
                                    new StackLayout {
                                        // StartAndExpand makes the text column take the spare
                                        // width and pushes the arrow to the right edge. The right
                                        // padding of 20 keeps text away from the arrow.
                                        HorizontalOptions = LayoutOptions.StartAndExpand,
                                        Padding = new Thickness(0,0,20,0),
                                        Children = { lesnaam, lesvakkenLabel }
                                    },
                                    lespijl
                                }
                            },
                            new BoxView { Color = MELNEMEX.COLOR(249, 249, 249), WidthRequest=100, HeightRequest=1 }
                        }
                    };
                }
            }

        }
    }
}
