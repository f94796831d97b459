/*
 * Builds the app's start screen in one of two modes chosen by LoginType: an intro text with a
 * continue button, or a username and password form. The constructor first applies the stored
 * language, then stacks a header with a language picker, the chosen content and a footer with two
 * link buttons. Widgets are held in fields so ChangeLanguage can rewrite their texts whenever the
 * picker changes. A login checks the credentials through WordpressLogin, runs a sync through
 * WordpressWebRequest, stores the credentials and makes lespakketten_page the new root.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Realms;
using Xamarin.Forms;

namespace TeltaRen
{
    public class login_page : ContentPage
    {

        /// <summary>
        /// Maps the uppercase language codes to the names shown in the picker. The insertion order
        /// fixes each name's picker index, so NL gets index 1.
        /// </summary>
        Dictionary<string, string> landenlijst = new Dictionary<string, string>()
        {
            { "EN", "English" },
            { "NL", "Nederlands" },
            { "DE", "Deutsch" },
            { "FR", "François" },
            { "ES", "Español" }
        };

        /// <summary>
        /// Kept hidden. The flag image beside it opens it through Focus, so it only ever shows as
        /// its selection dialog.
        /// </summary>
        private Picker picker = new Picker() { IsVisible = false, VerticalOptions = LayoutOptions.CenterAndExpand, Title = "language" };
        /// <summary>
        /// Shows the flag of the current language; ChangeLanguage sets its source.
        /// </summary>
        private Image img = new Image() { WidthRequest = 30, HorizontalOptions = LayoutOptions.End };
        private Label lbl_text = new Label();
        private Label lbl_more = new Label();
        /// <summary>
        /// These declared instances get their texts from the ChangeLanguage call in the
        /// constructor. The builder methods then replace them with new ones, so later language
        /// changes reach the widgets that are actually on screen.
        /// </summary>
        private CustomButton btn_store = new CustomButton();
        private CustomButton btn_profile = new CustomButton();
        private CustomButton btn_continue = new CustomButton();

        //login placeholders
        private Label title = new Label();
        /// <summary>
        /// These are placed on the page only in loginform mode, but ChangeLanguage updates them in
        /// either mode.
        /// </summary>
        private LightEntry entr_gebruiker = new LightEntry();
        private LightEntry entr_wachtwoord = new LightEntry();
        private CustomButton btn_login = new CustomButton();

        StackLayout header { get; set; }
        StackLayout content { get; set; }
        StackLayout login_form { get; set; }
        StackLayout footer { get; set; }

        /// <summary>
        /// ChangeLanguage runs before any builder, so Settings.Language already holds the lowercase
        /// code, for example "nl", when the builders run. The content is built first, then the
        /// header, then the footer.
        /// </summary>
        public login_page(LoginType type)
        {
            this.ChangeLanguage(Settings.Language.ToUpper());
            StackLayout content;
            // Any LoginType other than loginform gets the intro content.
            if (type != LoginType.loginform) { content = login_content_info(); } else { content = login_content_form(); }
            this.Padding = new Thickness(0, 0);
            this.BackgroundColor = MELNEMEX.txt_lightblue;
            NavigationPage.SetHasNavigationBar(this, false);
            StackLayout main_stack = new StackLayout();
            // Children stack top to bottom as header, content, footer. The footer's EndAndExpand
            // pushes it to the bottom of the screen.
            main_stack.Children.Add(login_page_header());
            main_stack.Children.Add(content);
            main_stack.Children.Add(login_page_footer());
            this.Content = main_stack;
        }

        /// <summary>
        /// Each call appends the five names to the picker again and attaches another change
        /// handler; the constructor calls it once per page.
        /// </summary>
        public StackLayout login_page_header()
        {
            foreach (var item in landenlijst)
            {
                picker.Items.Add(item.Value);
            }

            // Selecting the stored language raises SelectedIndexChanged only if the handler below is
            // already attached; here it is attached later, so the stored language stays in effect on
            // open, and picking any other one raises it.
            picker.SelectedIndex = landenlijst.Keys.ToList().IndexOf(Settings.Language.ToUpper());

            // The picker is invisible, so focusing it from a tap on the flag is how its selection
            // dialog opens.
            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += (s, e) =>
            {

                picker.Focus();
            };

            img.GestureRecognizers.Add(tapGestureRecognizer);

            picker.SelectedIndexChanged += (sender, args) =>
            {
                // Turns the chosen display name back into its code; for example, "Deutsch" gives
                // "DE". The names are unique, so the loop runs once.
                var vals = landenlijst.Where(p => p.Value == picker.Items[picker.SelectedIndex]).Select(p => p.Key);
                foreach (var item in vals)
                {

                    ChangeLanguage(item);
                }
            };
            // Top padding comes from App.DeviceValue(20, 0). The row holds the hidden picker and
            // the flag, with a divider below it.
            StackLayout page_header = new StackLayout()
            {
                Padding = new Thickness(0, App.DeviceValue(20, 0), 0, 0),
                Children =
                {
                    new StackLayout() {
                        Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.Fill, Padding = new Thickness(10),
                        Children = { picker,img }
                    },
                    new StackLayout() {
                        Children = { Divider() }
                    }
                }
            };

            this.header = page_header;
            return page_header;
        }

        /// <summary>
        /// A full-width line one unit high, used under the language row.
        /// </summary>
        public BoxView Divider()
        {
            return new BoxView()
            {
                HorizontalOptions = LayoutOptions.Fill,
                BackgroundColor = MELNEMEX.COLOR(255, 255, 255, 0.50),
                HeightRequest = 1,
            };
        }

        /// <summary>
        /// Expects an uppercase code as in landenlijst: "DE" stores "de" in Settings.Language and
        /// loads the resource "melnemex.icon.lang.DE". Any new localized widget must also be set
        /// here, or it keeps its old language after a switch.
        /// </summary>
        public void ChangeLanguage(string key)
        {

            Settings.Language = key.ToLower();
            btn_store.Text = MELNEMEX.LOC("ext_store", true);
            btn_profile.Text = MELNEMEX.LOC("ext_profile", true);
            lbl_text.Text = MELNEMEX.LOC("intro", false);
            lbl_more.Text = MELNEMEX.LOC("moreabout", false);
            btn_continue.Text = MELNEMEX.LOC("continue", true);
            img.Source = ImageSource.FromResource("melnemex.icon.lang." + key);

            title.Text = MELNEMEX.LOC("login", false);
            entr_gebruiker.Placeholder = MELNEMEX.LOC("username", false);
            entr_wachtwoord.Placeholder = MELNEMEX.LOC("password", false);
            btn_login.Text = MELNEMEX.LOC("login", true);
            Console.WriteLine(Settings.Language);
        }

        /// <summary>
        /// Replaces btn_store and btn_profile with new buttons, so the Clicked handlers and
        /// ChangeLanguage both act on the instances that end up in the footer.
        /// </summary>
        public StackLayout login_page_footer()
        {

            btn_store = new CustomButton()
            {
                Text = MELNEMEX.LOC("ext_store", true),
                CornerRadius = 0,
                TextColor = Color.White,
                BackgroundColor = MELNEMEX.COLOR(255, 255, 255, 0.20)
            };
            btn_profile = new CustomButton()
            {
                Text = MELNEMEX.LOC("ext_profile", true),
                CornerRadius = 0,
                TextColor = Color.White,
                BackgroundColor = MELNEMEX.COLOR(255, 255, 255, 0.20)
            };

            // Event handlers for IOS and Android Buttons
            btn_store.Clicked += (object sender, EventArgs e) => { Device.OpenUri(new Uri(MELNEMEX.LOC("website", false))); };
            // Both buttons open pages outside the app. new Uri throws if the localized website
            // text, or App.domain with its path, is not an absolute URI.
            btn_profile.Clicked += (object sender, EventArgs e) => { Device.OpenUri(new Uri(App.domain + "/bewerk-profiel")); };

            // EndAndExpand takes the leftover height, keeping the buttons at the bottom, with
            // profile listed above store.
            StackLayout page_footer = new StackLayout()
            {
                BackgroundColor = Color.Transparent,
                VerticalOptions = LayoutOptions.EndAndExpand,
                Padding = new Thickness(0, 0, 0, 20),
                Spacing = 2,
                Children = { btn_profile, btn_store }
            };
            footer = page_footer;
            return page_footer;
        }

        /// <summary>
        /// Builds the intro mode: a bold heading, the intro text and a continue button, all inside
        /// a ScrollView so long texts can scroll.
        /// </summary>
        public StackLayout login_content_info()
        {
            btn_continue = new CustomButton()
            {
                BackgroundColor = MELNEMEX.COLOR(255, 255, 255, 0.2),
                CornerRadius = 0,
                TextColor = Color.White,
                Text = MELNEMEX.LOC("continue", true)
            };

            btn_continue.Clicked += async delegate
            {
                // Disabled and hidden while the form page is pushed, so a second tap cannot push a
                // second one; back on this page, the button is there again.
                btn_continue.IsEnabled = false;
                btn_continue.IsVisible = false;
                // Pushes a second login_page in form mode without animation. The await returns
                // once the push completes, not when that page is closed.
                await Navigation.PushAsync(new login_page(LoginType.loginform), false);
                btn_continue.IsEnabled = true;
                btn_continue.IsVisible = true;
            };

            //info tekst
            lbl_text = new Label()
            {
                Text = MELNEMEX.LOC("intro", false),
                FontSize = 15,
                TextColor = Color.White,
                HorizontalTextAlignment = TextAlignment.Start
            };
            lbl_more = new Label()
            {
                FontAttributes = FontAttributes.Bold,
                Text = MELNEMEX.LOC("moreabout", false),
                FontSize = 20,
                TextColor = Color.White,
                HorizontalTextAlignment = TextAlignment.Center
            };

            // This local variable shadows the content property; the property is set from it at the
            // end.
            StackLayout content = new StackLayout()
            {
                VerticalOptions = LayoutOptions.StartAndExpand,
                Orientation = StackOrientation.Vertical,
                Spacing = 0,
                Padding = 0,
                Children =
                {
                    new ScrollView()
                    {
                        IsClippedToBounds = true,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        Content = new StackLayout()
                        {
                            Padding = 20,
                            Spacing = 20,
                            Children = { lbl_more,lbl_text, btn_continue }
                        }
                    }
                }
            };

            this.content = content;
            return content;
        }

        /// <summary>
        /// Builds the form mode. The fields are prefilled with the credentials stored by the last
        /// successful login, and the indicator label stays hidden until a login starts.
        /// </summary>
        public StackLayout login_content_form()
        {
            btn_login = new CustomButton()
            {
                Text = MELNEMEX.LOC("login", true),
                BackgroundColor = MELNEMEX.COLOR(255, 255, 255, 0.2),
                TextColor = Color.White,
                CornerRadius = 0,
            };

            // Header
            title = new Label()
            {
                Text = MELNEMEX.LOC("login", false),
                FontSize = 20,
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Center
            };

            entr_gebruiker = new LightEntry()
            {
                Text = Settings.UserName,
                Placeholder = MELNEMEX.LOC("username", false),
                HeightRequest = 40
            };
            entr_wachtwoord = new LightEntry()
            {
                Text = Settings.Password,
                Placeholder = MELNEMEX.LOC("password", false),
                HeightRequest = 40,
                IsPassword = true
            };
            Label indicator = new Label()
            {
                FontSize = 16,
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Center,
                IsVisible = false,
                IsEnabled = false
            };

            // Event handlers for Android and IOS
            btn_login.Clicked += async (object sender, EventArgs e) =>
            {
                indicator.Text = MELNEMEX.LOC("logininproces", false);
                PingResponse valid = null;

                indicator.IsVisible = true;
                indicator.IsEnabled = true;
                // The button stays disabled from here until one of the outcome branches enables it
                // again.
                btn_login.IsEnabled = false;

                await Task.Run(() =>
                {
                    // Login runs on a worker thread. valid keeps its null start value if the call
                    // returns null.
                    valid = new WordpressLogin().Login(entr_gebruiker.Text, entr_wachtwoord.Text);
                });

                try
                {
                    // When valid is null the request failed, which is told, and the button is
                    // enabled again.
                    if (valid != null)
                    {
                        if (valid.valid)
                        {
                            // Hidden, not only disabled, while the sync runs; the failure paths
                            // below show it again.
                            btn_login.IsVisible = false;

                            indicator.Text = MELNEMEX.LOC("syncing", false);
                            bool dataRecieved = false;
                            await Task.Run(() =>
                            {
                                // Waits on the sync result inside a worker task, so the UI thread
                                // is not blocked.
                                dataRecieved = WordpressWebRequest.WP_Request(true, true).Result;
                            });
                            Console.WriteLine("Datasync completed");
                            // A failed sync stops here, before the credentials are stored, so the
                            // saved ones and LoggedIn stay as they were.
                            if (!dataRecieved)
                            {
                                indicator.Text = MELNEMEX.LOC("connectwifi", false);
                                btn_login.IsVisible = true;
                                btn_login.IsEnabled = true;
                                return;
                            }

                            Settings.UserName = entr_gebruiker.Text;
                            Settings.Password = entr_wachtwoord.Text;
                            // LoggedIn is stored as the string "true", not as a bool.
                            Settings.LoggedIn = "true";

                            // Replacing MainPage drops this navigation stack, so Back cannot
                            // return to the login pages.
                            Application.Current.MainPage = new NavigationPage(new lespakketten_page());
                        }
                        else
                        {
                            // Only the message "devicesFull" gets its own text; any other refusal
                            // shows the generic invalid-login text.
                            if (valid.message == "devicesFull")
                            {
                                indicator.HorizontalTextAlignment = TextAlignment.Center;
                                indicator.Text = MELNEMEX.LOC("devicesFull", false);
                                btn_login.IsVisible = true;
                                btn_login.IsEnabled = true;
                            }
                            else
                            {
                                indicator.HorizontalTextAlignment = TextAlignment.Center;
                                indicator.Text = MELNEMEX.LOC("logininvalid", false);
                                btn_login.IsVisible = true;
                                btn_login.IsEnabled = true;
                            }
                        }
                    }
                    else
                    {
                        indicator.Text = MELNEMEX.LOC("connectwifi", false);
                        // The button was never hidden on this path, so enabling it is enough.
                        btn_login.IsEnabled = true;
                    }
                }
                catch (Exception ex)
                {
                    // Any exception after the credential check is reported through App.Capture,
                    // and the form is made usable again without showing a message.
                    App.Capture(ex);
                    indicator.IsVisible = false;
                    btn_login.IsVisible = true;
                    btn_login.IsEnabled = true;
                }
            };

            // WidthRequest reads Application.Current.MainPage.Width, so a MainPage must already
            // exist when the form is built.
            StackLayout login_form = new StackLayout()
            {
                VerticalOptions = LayoutOptions.StartAndExpand,
                Orientation = StackOrientation.Vertical,
                WidthRequest = Application.Current.MainPage.Width,
                Spacing = 20,
                Padding = 20,
                Children =
                {
                   title,
                   entr_gebruiker,
                   entr_wachtwoord,
                   indicator,
                   btn_login
                }
            };

            this.login_form = login_form;
            return login_form;
        }
    }
}
