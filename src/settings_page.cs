/*
 * Modal settings page that shows the stored username and device GUID and lets the user edit first
 * and last name, set a new password, log out, or close the page. Both update actions first
 * re-check the stored credentials with WordpressLogin.Login on a background task, then send the
 * change request on another background task. Only after the server confirms do they write the new
 * value into Settings and pop the modal. Failures are reported through lbl_pws_error, which sits
 * above the password entries. Logout clears the stored credentials and swaps the app's main page
 * for the login form.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Plugin.Permissions;
using Xamarin.Forms;

namespace TeltaRen
{
    public class settings_page : ContentPage
    {
        Picker pick_lang { get; set; }
        CustomButton btn_back, btn_logout, btn_save, btn_save_password, btn_cancel;

        Label lbl_pw_error, lbl_pws_error, lbl_user, lbl_device;

        /// <summary>
        /// The two password entries start empty and mask their input.
        /// </summary>
        EntrySettings ent_firstname, ent_lastname, ent_pw_new, ent_pw_rep;

        public settings_page()
        {
            // Texts come from MELNEMEX.LOC; the second argument is true for button captions and
            // false for labels and placeholders.
            btn_back = new CustomButton { Text = MELNEMEX.LOC("back", true), CornerRadius = 2 };
            btn_logout = new CustomButton { Text = MELNEMEX.LOC("logout", true), CornerRadius = 2, BackgroundColor = Color.FromRgb(255, 70, 70), TextColor = Color.White };
            btn_cancel = new CustomButton { Text = MELNEMEX.LOC("cancel", true), CornerRadius = 2, BackgroundColor = Color.Gray, TextColor = Color.White };

            btn_save = new CustomButton { Text = MELNEMEX.LOC("updateProfile", true), BackgroundColor = MELNEMEX.txt_lightblue, TextColor = Color.White, CornerRadius = 2 };
            btn_save_password = new CustomButton { Text = MELNEMEX.LOC("updatePassword", true), BackgroundColor = MELNEMEX.txt_lightblue, TextColor = Color.White, CornerRadius = 2 };

            lbl_pw_error = new Label { TextColor = MELNEMEX.COLOR(112, 111, 111), IsVisible = false, HorizontalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.CenterAndExpand };
            lbl_pws_error = new Label { TextColor = MELNEMEX.COLOR(112, 111, 111), IsVisible = false, HorizontalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.CenterAndExpand };

            ent_firstname = new EntrySettings(Settings.FirstName, MELNEMEX.LOC("firstname", false));
            ent_lastname = new EntrySettings(Settings.LastName, MELNEMEX.LOC("surname", false));

            lbl_user = new Label { Text = Settings.UserName, TextColor = MELNEMEX.COLOR(112, 111, 111), HorizontalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.CenterAndExpand };
            lbl_device = new Label { Text = Settings.GUID, TextColor = MELNEMEX.COLOR(112, 111, 111), HorizontalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.CenterAndExpand };

            ent_pw_new = new EntrySettings("", MELNEMEX.LOC("newpassword", false), true);
            ent_pw_rep = new EntrySettings("", MELNEMEX.LOC("newpasswordconfirm", false), true);

            // The handlers await the update tasks but ignore their results; each update closes the
            // page itself on success.
            btn_save.Clicked += async (object sender, EventArgs e) =>
            {
                await UpdateSettings();
            };

            btn_save_password.Clicked += async (object sender, EventArgs e) =>
            {
                await UpdatePassword();
            };

            btn_back.Clicked += async (object sender, EventArgs e) =>
            {
                await Navigation.PopModalAsync();
            };
            btn_cancel.Clicked += async (object sender, EventArgs e) =>
            {
                await Navigation.PopModalAsync();
            };
            // Logout replaces MainPage with a new NavigationPage instead of popping, which drops
            // this modal and the whole existing navigation stack.
            btn_logout.Clicked += Logout;

            Content = new ScrollView
            {
                Content = new StackLayout
                {
                    BackgroundColor = Color.White,
                    Padding = new Thickness(40, 40, 40, 40),

                    Spacing = 14,
                    Children = 
                    {
                        lbl_user,
                        new LabelSmall(MELNEMEX.LOC("deviceId", false)),
                        lbl_device,

                        new LabelSmall(MELNEMEX.LOC("personaldata", false)),
                        ent_firstname,
                        ent_lastname,
                        btn_save,

                        new LabelSmall(MELNEMEX.LOC("changepassword", false)),
                        lbl_pws_error,
                        ent_pw_new,
                        ent_pw_rep,

                        btn_save_password,
                        btn_logout,
                        btn_cancel


                    }
                }
            };
        }

        /// <summary>
        /// Only UserName and Password are blanked; FirstName, LastName and GUID stay in Settings.
        /// </summary>
        void Logout(object sender, EventArgs e)
        {
            Settings.UserName = string.Empty;
            Settings.Password = string.Empty;
            Application.Current.MainPage = new NavigationPage(new login_page(LoginType.loginform));
        }

        /// <summary>
        /// Returns true only when both the credential check and the name change succeed. A failed
        /// credential check (null or invalid ping) shows the error label. A name change the server
        /// rejects returns false, leaving the page open with no message.
        /// </summary>
        async Task<bool> UpdateSettings()
        {
            lbl_pw_error.IsVisible = false;
            lbl_pws_error.IsVisible = false;

            PingResponse ping = null;

            // The network calls block, so they run on a pool thread, and the UI thread resumes
            // after the await to touch controls.
            await Task.Run(() =>
            {
                ping = new WordpressLogin().Login(Settings.UserName, Settings.Password);
            });

            if (ping != null && ping.valid)
            {
                bool changedUserSuccesfully = false;

                //update user
                await Task.Run(() =>
                {
                    // The entries are read inside the background task; WordpressChangeUser sends
                    // Settings.UserName and Settings.Password along with the names.
                    changedUserSuccesfully = new WordpressChangeUser(ent_firstname.Text, ent_lastname.Text).ChangeUser();
                });

                //update app settings
                if (changedUserSuccesfully)
                {
                    // Local settings are overwritten only after the server has accepted the
                    // change, so they stay in step with the server.
                    Settings.FirstName = ent_firstname.Text;
                    Settings.LastName = ent_lastname.Text;
                    // Not awaited, so the method returns true while the modal is still closing.
                    Navigation.PopModalAsync();
                    return true;
                }
            }
            else
            {
                lbl_pws_error.IsVisible = true;
                lbl_pws_error.Text = "Validatie met server mislukt. Bent u verbonden met internet?";
                return false;
            }
            return false;
        }

        /// <summary>
        /// Requires the two new-password entries to match and be non-empty. For example, "abc" and
        /// "abc" pass, while "abc" and "abd", or two empty entries, show the mismatch message
        /// without any network call.
        /// </summary>
        async Task<bool> UpdatePassword()
        {
            lbl_pw_error.IsVisible = false;
            lbl_pws_error.IsVisible = false;

            if (ent_pw_new.Text== ent_pw_rep.Text && !string.IsNullOrEmpty(ent_pw_new.Text))
            {
                PingResponse ping = null;

                // Validation uses the old stored password, so it must happen before
                // Settings.Password is replaced below.
                await Task.Run(() =>
                {
                    ping = new WordpressLogin().Login(Settings.UserName, Settings.Password);
                });

                if (ping != null && ping.valid)
                {
                    bool changedPasswordSuccesfully = false;


                    //update password
                    await Task.Run(() =>
                    {
                        changedPasswordSuccesfully = new WordpressChangePassword(ent_pw_new.Text).ChangePassword();
                    });

                    if (changedPasswordSuccesfully)
                    {
                        // Storing the new password lets later calls, such as WordpressChangeUser
                        // and the next login, authenticate with it.
                        Settings.Password = ent_pw_new.Text;
                        Navigation.PopModalAsync();
                        return true;
                    }
                    // Reached when the server refuses the change; it shows the same connection
                    // message as a failed credential check.
                    lbl_pws_error.IsVisible = true;
                    lbl_pws_error.Text = "Validatie met server mislukt. Bent u verbonden met internet?";
                }
                else
                {
                    lbl_pws_error.IsVisible = true;
                    lbl_pws_error.Text = "Validatie met server mislukt. Bent u verbonden met internet?";
                    return false;
                }

            }
            else
            {
                lbl_pws_error.IsVisible = true;
                lbl_pws_error.Text = "De wachtwoorden komen niet overeen";
                return false;
            }
            return false;
        }

        /// <summary>
        /// Small grey centred caption used for the section headings.
        /// </summary>
        class LabelSmall : Label
        {
            public LabelSmall(string labelText)
            {
                Text = labelText;
                TextColor = MELNEMEX.COLOR(170, 170, 170);
                FontSize = 12;
                HorizontalTextAlignment = TextAlignment.Center;
                HorizontalOptions = LayoutOptions.CenterAndExpand;
            }
        }

        /// <summary>
        /// Light grey entry used for the name and password fields. IsPassword is set only when true
        /// is passed; otherwise it keeps the DarkEntry default.
        /// </summary>
        class EntrySettings : DarkEntry
        {
            public EntrySettings(string text = "", string placeholder = "", bool isPassword = false)
            {
                if (isPassword) IsPassword = true;
                Text = text;
                TextColor = MELNEMEX.COLOR(170, 170, 170);
                BackgroundColor = MELNEMEX.COLOR(240, 240, 240);
                HorizontalOptions = LayoutOptions.FillAndExpand;
                Placeholder = placeholder;

            }


        }
    }

}
