/*
 * Shows one lesson as a full-screen page with three switchable views: description, course list and
 * extra description. The constructor loads the lesson and its courses from Realm, labels each
 * course by position and prebuilds the course and description layouts. ChangeContent then swaps
 * the page's Content when a tab in the GridBar is tapped. Each layout builds its own header and
 * tab bar instead of sharing instances. The static OnClicked event is raised on every tab switch
 * and on the back button, and tapping a course opens vak_page modally.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Realms;
using Newtonsoft.Json;

namespace TeltaRen
{
    public class les_page : ContentPage
    { 
        CustomButton btn_menu = new CustomButton
        {
            BackgroundColor = Color.FromRgba(0, 0, 0, 0),
            HorizontalOptions = LayoutOptions.StartAndExpand,
            WidthRequest = 22f,
            HeightRequest = 22f
        };

        Les les;
        int lesId;
        List<Vak> _listvakken;
        Realm realm;

        private StackLayout _vakken;
        private StackLayout _beschrijving;
        private StackLayout _beschrijvingExtra;

        private StackLayout content;
        private StackLayout content_extra;

        /// <summary>
        /// Being static, subscribers receive raises from every les_page instance; it fires before
        /// each content switch and before the back navigation.
        /// </summary>
        public static event ClickAction OnClicked;
        public delegate void ClickAction();

        /// <summary>
        /// Order matters here: realm, lesId and les must be set before the layout builders run,
        /// because les_header reads les.titel and les_vakken_page reads _listvakken. The vak labels
        /// are assigned before that list is handed to the cells.
        /// </summary>
        public les_page(int lesId, Les_page_content contentType = Les_page_content.beschrijving)
        {
            realm = Realm.GetInstance();
            this.lesId = lesId;
            les = SyncObject.GetLes(lesId);

            _listvakken = GetVakken(lesId);
            // Labels are 1-based positions in GetVakken order, not course ids; for example the
            // third course shows the localized "course" text followed by " 3".
            for (int i = 0; i < _listvakken.Count; i++)
                _listvakken[i].vak_label = MELNEMEX.LOC("course", false) + " " + (i + 1);
            
            Console.WriteLine("Listvakken: " + _listvakken.Count);
            _vakken = les_vakken_page();
            _beschrijving = les_beschrijving_page();
            _beschrijvingExtra = les_beschrijving_extra_page();

            // The description view is the default when no contentType is passed.
            ChangeContent(contentType);
        }

        /// <summary>
        /// Walks the lesson's LesVak links ordered by _id. For each link it appends every Vak whose
        /// id matches the link's vak_id, ordered by _id, so the result follows link order and a vak
        /// linked twice appears twice. Each ToList comes before OrderBy, so the sorting runs in
        /// memory over the fetched results.
        /// </summary>
        public List<Vak> GetVakken(int id)
        {
            List<Vak> vakken = new List<Vak>();
            try
            {
                foreach (var lesvak in realm.All<LesVak>().Where(_l => _l.les_id == id).ToList().OrderBy(l => l._id).ToList())
                {
                    vakken.AddRange(realm.All<Vak>().Where(v => v.id == lesvak.vak_id).ToList().OrderBy(l => l._id).ToList());
                }
                    
                return vakken;
            }catch (Exception e)
            {
                App.Capture(e);
                return vakken;
            }
        }

        /// <summary>
        /// The course and description views are reused from the constructor. The extra view is
        /// rebuilt on every switch, so it reloads the lesson and shows its current
        /// beschrijving_extra. A value not listed here leaves Content unchanged and raises nothing.
        /// </summary>
        void ChangeContent(Les_page_content contentType)
        {
            switch(contentType)
            {
                case Les_page_content.vakken:
                    OnClicked?.Invoke();
                    this.Content = _vakken;
                    break;
                case Les_page_content.beschrijvingExtra:
                    OnClicked?.Invoke();
                    this.Content = les_beschrijving_extra_page();
                    break;
                case Les_page_content.beschrijving:
                    OnClicked?.Invoke();
                    this.Content = _beschrijving;
                    break;
            }
        }

        /// <summary>
        /// Builds the title bar: a back arrow under a transparent 40x40 button, the centered lesson
        /// title, and an empty 40x40 grid on the right that matches the arrow's width. The local
        /// btn_menu is separate from the field of the same name.
        /// </summary>
        public StackLayout les_header()
        {
            CustomButton btn_menu = new CustomButton
            {
                BackgroundColor = Color.FromRgba(0, 0, 0, 0),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                WidthRequest = 40f,
                HeightRequest = 40f
            };

            // The back tap raises OnClicked and then starts popping this modal page with
            // animation. PopModalAsync is not awaited, so GC.Collect runs while the pop is still
            // pending.
            btn_menu.Clicked += (sender, e) =>
            {
                
                OnClicked?.Invoke();
                Navigation.PopModalAsync(true);
                GC.Collect();
                return;
            };

            var top_bar = new StackLayout
            {
                BackgroundColor = MELNEMEX.txt_lightblue,
                HeightRequest = App.DeviceValue(85, 45),
                MinimumHeightRequest = 85f,
                VerticalOptions = LayoutOptions.Start,
                Orientation = StackOrientation.Vertical,
                Spacing = 0,
                Padding = 0,
                Children =
                {
                    new StackLayout {
                        // Horizontal row holding the arrow, the title and the right-hand grid.
                        Orientation = StackOrientation.Horizontal,
                        Padding = new Thickness(14f, App.DeviceValue(34, 14), 14f, 14f),
                        Children =
                        {
                            new Grid
                            {
                                HeightRequest = 40f,
                                WidthRequest = 40f,
                                HorizontalOptions = LayoutOptions.Start,
                                Children = {
                                    new Image {
                                        HeightRequest = 20f,
                                        WidthRequest = 20f,
                                        Source = ImageSource.FromResource("melnemex.icon.back.png"),
                                        Aspect = Aspect.AspectFit,
                                        HorizontalOptions = LayoutOptions.StartAndExpand,
                                        VerticalOptions = LayoutOptions.CenterAndExpand,
                                    },
                                    btn_menu
                                }
                            },
                            new Label{
                                Text = les.titel,
                                FontSize = 16,
                                HeightRequest = 24f,
                                HorizontalTextAlignment = TextAlignment.Center,
                                VerticalTextAlignment = TextAlignment.Center,
                                TextColor = Color.White,
                                HorizontalOptions = LayoutOptions.CenterAndExpand
                            },
                            new Grid
                            {
                                HeightRequest = 40f,
                                WidthRequest = 40f,
                                HorizontalOptions = LayoutOptions.End,
                                Children = {
                                    new Image {
                                        Aspect = Aspect.AspectFit,
                                    },
                                }
                            },
                        }
                    },
                    new BoxView
                    {
                        BackgroundColor = MELNEMEX.COLOR(255, 255, 255, 0.2),
                        HeightRequest = 1f,
                        HorizontalOptions = LayoutOptions.Fill
                    }
                }
            };

            return top_bar;
        }

        /// <summary>
        /// The MultiContent goes into the content field, not the local of the same name declared
        /// below. That local is the whole page layout returned to the constructor.
        /// </summary>
        StackLayout les_beschrijving_page()
        {
            this.content = new MultiContent(les.titel, les.beschrijving);

            StackLayout top_bar = les_header();

            StackLayout content = new StackLayout
            {
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 65f,
                Spacing = 0,
                Children = {
                    top_bar,
                    new ScrollView {
                        IsClippedToBounds = true,
                        VerticalOptions = LayoutOptions.StartAndExpand,
                        Content = new StackLayout {
                            Spacing = 0,
                            Children = { GridBar(), this.content}
                        }
                    },
                    MELNEMEX.FOOTER()
                }
            };

            return content;
        }

        /// <summary>
        /// Reads the lesson again through SyncObject instead of using the les field, so each switch
        /// shows the stored lesson as it is at that moment. The new MultiContentExtra replaces the
        /// previous one in content_extra.
        /// </summary>
        StackLayout les_beschrijving_extra_page()
        {
            Les les = SyncObject.GetLes(lesId);

            content_extra = new MultiContentExtra(les.titel, les.beschrijving_extra);

            Console.WriteLine("MULTI CONTENT " + les.beschrijving_extra.Count);

            StackLayout top_bar = les_header();

            StackLayout content = new StackLayout
            {
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 65f,
                Spacing = 0,
                Children = {
                    top_bar,
                    new ScrollView {
                        IsClippedToBounds = true,
                        VerticalOptions = LayoutOptions.StartAndExpand,
                        Content = new StackLayout {
                            Spacing = 0,
                            Children = { GridBar(), this.content_extra}
                        }
                    },
                    MELNEMEX.FOOTER()
                }
            };

            return content;
        }

        /// <summary>
        /// The course view stacks the title bar, the tab bar, the localized "courses" heading and
        /// the list built from _listvakken with the labels set in the constructor.
        /// </summary>
        StackLayout les_vakken_page()
        {
            StackLayout top_bar = les_header();

            StackLayout content = new StackLayout
            {
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 65f,
                Spacing = 0,
                Children = {
                    top_bar,
                    new ScrollView {
                        IsClippedToBounds = true,
                        VerticalOptions = LayoutOptions.StartAndExpand,
                        Content = new StackLayout {
                            Spacing = 0,
                            Children = { GridBar(), MELNEMEX.CATEGORY(MELNEMEX.LOC("courses", false)),
                                new StackLayout {
                                    Children = {
                                        CreateVakkenList(_listvakken)
                                    }
                                }
                            }
                        }
                    },
                    MELNEMEX.FOOTER()
                }
            };

            return content;
        }

        /// <summary>
        /// Rows are a fixed 86 high and are bound to Vak objects through VakListCell. The
        /// zero-height Label fills the header slot without taking space.
        /// </summary>
        public ListView CreateVakkenList(List<Vak> vakken)
        {
            var vakListView = new ListView { };

            vakListView.Header = new Label { HeightRequest = 0 };

            vakListView.RowHeight = 86;
            vakListView.SeparatorVisibility = SeparatorVisibility.None;
            vakListView.HorizontalOptions = LayoutOptions.FillAndExpand;
            vakListView.BackgroundColor = Color.White;
            vakListView.VerticalOptions = LayoutOptions.Start;
            vakListView.ItemsSource = vakken;
            vakListView.ItemTemplate = new DataTemplate(typeof(VakListCell));

            // SelectedItem is cleared first so the tapped row does not stay highlighted, then the
            // course page for the tapped Vak's id opens as a modal. The cast uses as, so an item
            // that is not a Vak gives null and item.id throws.
            vakListView.ItemTapped += async (sender, e) => {
                var item = e.Item as Vak;
                vakListView.SelectedItem = null; //de-select
                await Navigation.PushModalAsync(new vak_page(item.id), true);
                return;
            };

            return vakListView;
        }

        /// <summary>
        /// Row template: the bound vak_label in grey over the bound titel in small bold light blue,
        /// with a right arrow, followed by a 1-high light grey separator. Bindings resolve against
        /// each row's Vak.
        /// </summary>
        class VakListCell : ViewCell
        {
            public VakListCell()
            {
                Label titleLabel = new Label
                {
                    TextColor = MELNEMEX.COLOR(112, 111, 111)
                };
                titleLabel.SetBinding(Label.TextProperty, "vak_label");

                Label _id = new Label();
                _id.SetBinding(Label.TextProperty, "id");
                int.TryParse(_id.Text, out int id);

                Label subItem = new Label
                {
                    TextColor = MELNEMEX.txt_lightblue,
                    FontSize = 10,
                    FontAttributes = FontAttributes.Bold
                };
                subItem.SetBinding(Label.TextProperty, "titel");

                var nav_icon = new Image
                {
                    HorizontalOptions = LayoutOptions.End,
                    Source = ImageSource.FromResource("melnemex.icon.arrow_right_dark.png"),
                    Aspect = Aspect.AspectFit
                };

                var content = new StackLayout
                {
                    Children = {
                        new StackLayout {
                            Orientation = StackOrientation.Horizontal,
                            Padding = new Thickness(20f),
                            Children = {
                                new StackLayout {
                                    HorizontalOptions = LayoutOptions.StartAndExpand,
                                    Padding = new Thickness(0),
                                    Children = {
                                        titleLabel, subItem
                                    }
                                },
                                nav_icon
                            }
                        },
                        new BoxView
                        {
                            Color = MELNEMEX.COLOR(249, 249, 249),
                            WidthRequest = 100,
                            HeightRequest = 1
                        }
                    }
                };

                View = content;
            }
        }

        /// <summary>
        /// Tab bar with one row and three equal columns on a light blue background. The 1-unit
        /// column spacing lets that blue show between the white buttons as dividers. Column 0
        /// switches to the description, column 1 to the courses and column 2 to the extra
        /// description. A new grid is built for each page, so every layout has its own buttons and
        /// handlers.
        /// </summary>
        Grid GridBar()
        {
            Grid grid = new Grid();

            grid.HorizontalOptions = LayoutOptions.FillAndExpand;
            grid.RowSpacing = 0;
            grid.ColumnSpacing = 1;
            grid.BackgroundColor = MELNEMEX.txt_lightblue;
            grid.Padding = 0;
            grid.HeightRequest = 50;
            grid.MinimumHeightRequest = 50;
            grid.RowDefinitions.Add(new RowDefinition());
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            grid.ColumnDefinitions.Add(new ColumnDefinition());

            CustomButton organization = new CustomButton
            {
                Text = MELNEMEX.LOC("organization", true),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                TextColor = Color.Black,
                BackgroundColor = Color.White,
                Font = Font.OfSize("Gotham-Medium", 13),
                BorderColor = Color.Aqua,
                BorderWidth = 0,
                HeightRequest = 50,
                CornerRadius = 0
            };

            organization.Clicked += (sender, e) => {
                Console.WriteLine("Nav beschrijving");
                ChangeContent(Les_page_content.beschrijving);
            };

            grid.Children.Add(organization, 0, 0);

            CustomButton courses = new CustomButton
            {
                Text = MELNEMEX.LOC("courses", true),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 50,
                TextColor = Color.Black,
                BackgroundColor = Color.White,
                Font = Font.OfSize("Gotham-Medium", 13),
                BorderColor = Color.Red,
                BorderWidth = 0,
                CornerRadius = 0
            };

            courses.Clicked += (sender, e) => {
                Console.WriteLine("Nav vakken");
                ChangeContent(Les_page_content.vakken);
            };

            grid.Children.Add(courses, 1, 0);


            CustomButton extra = new CustomButton
            {
                Text = MELNEMEX.LOC("extra", true),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                TextColor = Color.Black,
                BackgroundColor = Color.White,
                Font = Font.OfSize("Gotham-Medium", 13),
                BorderColor = Color.Aqua,
                BorderWidth = 0,
                HeightRequest = 50,
                CornerRadius = 0
            };

            extra.Clicked += (sender, e) => {
                Console.WriteLine("Nav extra beschrijving");
                ChangeContent(Les_page_content.beschrijvingExtra);
            };

            grid.Children.Add(extra, 2, 0);

            return grid;
        }
    }
}
