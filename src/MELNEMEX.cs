/*
 * Static helpers for a Xamarin.Forms app. It holds translated interface strings, colour helpers
 * and small layout builders, and it turns stored content rows into view trees.
 * BuildStackFromContent and BuildStackFromContentExtra pass each row to CreateContentItem.
 * CreateContentItem builds the heading, video controls, formatted text, check-marked list rows,
 * read-more link and image strip, and calls FormatText, LOC and the two Realm queries for list
 * items. The shared state is the static UIlabels table and the two text colours, and
 * Settings.Language picks the language on every LOC call.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Timers;
using TeltaRen;
using Realms;
using Xamarin.Forms;

namespace TeltaRen
{
	/// <summary>
	/// Every member is static and builds new views on each call, so no instance or set-up call is
	/// needed before use.
	/// </summary>
	public static class MELNEMEX
    {
        /// <summary>
        /// Used for text inside &lt;blue&gt; tags, the play button background, the read-more link
        /// and its separator line.
        /// </summary>
        public static Color txt_lightblue = Color.FromRgb(57, 151, 198);
        /// <summary>
        /// Used for all FormatText text outside &lt;blue&gt; tags.
        /// </summary>
        public static Color txt_darkblue = Color.FromRgb(0, 53, 69);

		/// <summary>
		/// Outer key is a language code (nl, en, de, fr, es) and inner key is a label name. LOC
		/// indexes both levels directly, so a key added to one language must be added to all five.
		/// Otherwise LOC throws KeyNotFoundException for that language. The de, fr and es tables
		/// hold the same English text as en.
		/// </summary>
		public static Dictionary<string, Dictionary<string, string>> UIlabels = new Dictionary<string, Dictionary<string, string>>
		{
			{
				"nl", new Dictionary<string, string>{
					{ "intro", "Dit is een applicatie van een moderne methode bewegingsonderwijs voor kinderen van 3 t/m 8 jaar.\n" +
                    "De kracht van de methode ligt in het creëren van een bijzonder rijke speelomgeving in een kleine ruimte.\n" +
                    "Deze lessen nodigen kinderen uit om op eigen niveau, tempo en interesse te bewegen.\n" +
                    "Een omgeving waarin stilstaan moeilijk is.\n" +
                    "Deze lessen zijn samengesteld en beschreven door Active Kids en vormen een onderdeel van de methode Basislessen Bewegingsonderwijs.\n\n" +
                    "Auteurs: Jan Jansen, Piet de Vries en Klaas Bakker." },
					{ "deviceId", "Apparaat ID" },
                    { "moreabout", "Meer over \nActive Kids" },
					{ "back", "Terug" },
                    { "syranor", "Active Kids" },
                    { "personaldata", "Persoonsgegevens" },
			        { "changepassword", "Wachtwoord wijzigen" },
			        { "newpassword", "Nieuw wachtwoord" },
			        { "newpasswordconfirm", "Nieuw wachtwoord bevestigen" },
			        { "save", "Opslaan" },
                    { "updateProfile", "Profiel bijwerken" },
			        { "firstname", "Voornaam" },
			        { "surname", "Achternaam" },
                    { "updatePassword", "Wachtwoord bijwerken" },
			        { "cancel", "Annuleren" },
			        { "continue", "Verder" },
			        { "organization", "Organisatie" },
                    { "activities", "De activiteiten" },
                    { "readmore", "Lees meer" },
			        { "extra", "Extra" },
			        { "fullscreen", "Volledig scherm" },
			        { "close", "Sluiten" },
                    { "curriculum", "Lespakket" },
                    { "curricula", "Lespakketten" },
                    { "course", "Vak" },
                    { "courses", "Vakken" },
			        { "lesson", "Les" },
                    { "aboutcurriculum", "Over dit Lespakket" },
                    { "lessonplans", "Lessen" },
			        { "login", "Inloggen" },
			        { "logout", "Afmelden" },
			        { "logininvalid", "Login onjuist" },
			        { "devicesFull", "U heeft het maximaal aantal apparaten geregistreerd. Verwijder apparaten uit de lijst op uw profiel pagina en probeer opnieuw in te loggen." },
			        { "username", "Gebruikersnaam" },
			        { "email", "Emailadres" },
			        { "password", "Wachtwoord" },
			        { "logininproces", "Bezig met inloggen" },
			        { "playvideo", "Video afspelen" },
			        { "replayvideo", "Video herstarten" },
			        { "stopvideo", "Video stoppen" },
			        { "downloadvideo", "Video downloaden" },
			        { "connectwifi", "Verbind alstublieft met wifi" },
			        { "ext_store", "Naar de webshop" },
			        { "ext_profile", "Mijn profiel" },
			        { "syncing", "Synchroniseren..." },
			        { "website", "http://www.lessons.example/speelzaal" }
				}
			},
			{
				"en", new Dictionary<string, string>{
					{ "intro", "This is an application of a contemporary physical education curriculum for young children three to eight years old.\n" +
                    "Its power lies in creating a rich play environment in a small space. Children are invited to move at their own level, speed and interest.\n" +
                    "It is hard to stand still!\n" +
                    "This application is developed by the company Active Kids.\n\nAuthors: Jan Jansen, Piet de Vries and Klaas Bakker.\n\n" +
                    "Translation by: Anna Smit and Els Visser" },
					{ "deviceId", "Device ID" },
                    { "moreabout", "More about \nActive Kids" },
					{ "back", "Back" },
                    { "syranor", "Active Kids" },
                    { "personaldata", "Personal" },
			        { "changepassword", "Change password" },
			        { "newpassword", "New password" },
			        { "newpasswordconfirm", "Confirm password" },
			        { "extra", "Extra" },
			        { "firstname", "Firstname" },
			        { "surname", "Surname" },
			        { "cancel", "Cancel" },
			        { "updatePassword", "Update password" },
			        { "save", "Save" },
			        { "updateProfile", "Update profile" },
			        { "continue", "Continue" },
			        { "organization", "Organization" },
                    { "activities", "The activities" },
                    { "readmore", "Read more" },
			        { "fullscreen", "Fullscreen" },
			        { "close", "Close" },
                    { "curriculum", "Curriculum" },
                    { "curricula", "Curricula" },
                    { "courses", "Courses" },
                    { "course", "Course" },
			        { "lesson", "Lesson" },
                    { "aboutcurriculum", "About this Curriculum" },
                    { "lessonplans", "Lessons" },
			        { "login", "Login" },
			        { "logout", "Logout" },
			        { "logininvalid", "Login invalid" },
			        { "devicesFull", "No empty device slots available. Please remove devices from your profile page to login." },
			        { "username", "Username" },
			        { "email", "Email" },
			        { "password", "Password" },
			        { "logininproces", "Logging in" },
			        { "playvideo", "Play video" },
			        { "replayvideo", "Replay video" },
			        { "stopvideo", "Stop video" },
			        { "downloadvideo", "Download video" },
			        { "connectwifi", "Please connect to wifi" },
			        { "ext_store", "Visit the webshop" },
			        { "ext_profile", "My profile" },
			        { "syncing", "Syncing data..." },
			        { "website", "http://www.activekids.example/" }
				}
            },
		    {
		        "de", new Dictionary<string, string>{
		            { "intro", "This is an application of a contemporary physical education curriculum for young children three to eight years old.\n" +
		                       "Its power lies in creating a rich play environment in a small space. Children are invited to move at their own level, speed and interest.\n" +
		                       "It is hard to stand still!\n" +
		                       "This application is developed by the company Active Kids.\n\nAuthors: Jan Jansen, Piet de Vries and Klaas Bakker.\n\n" +
		                       "Translation by: Anna Smit and Els Visser" },
		            { "deviceId", "Device ID" },
		            { "firstname", "Firstname" },
		            { "surname", "Surname" },
		            { "updateProfile", "Update profile" },
		            { "moreabout", "More about \nActive Kids" },
		            { "back", "Back" },
		            { "syranor", "Active Kids" },
		            { "extra", "Extra" },
		            { "personaldata", "Personal" },
		            { "changepassword", "Change password" },
		            { "newpassword", "New password" },
		            { "newpasswordconfirm", "Confirm password" },
		            { "cancel", "Cancel" },
		            { "updatePassword", "Update password" },
		            { "save", "Save" },
		            { "continue", "Continue" },
		            { "organization", "Organization" },
		            { "activities", "The activities" },
		            { "readmore", "Read more" },
		            { "fullscreen", "Fullscreen" },
		            { "close", "Close" },
		            { "curriculum", "Curriculum" },
		            { "curricula", "Curricula" },
		            { "courses", "Courses" },
		            { "course", "Course" },
		            { "lesson", "Lesson" },
		            { "aboutcurriculum", "About this Curriculum" },
		            { "lessonplans", "Lessons" },
		            { "login", "Login" },
		            { "logout", "Logout" },
		            { "logininvalid", "Login invalid" },
		            { "devicesFull", "No empty device slots available. Please remove devices from your profile page to login." },
		            { "username", "Username" },
		            { "email", "Email" },
		            { "password", "Password" },
		            { "logininproces", "Logging in" },
		            { "playvideo", "Play video" },
		            { "replayvideo", "Replay video" },
		            { "stopvideo", "Stop video" },
		            { "downloadvideo", "Download video" },
		            { "connectwifi", "Please connect to wifi" },
		            { "ext_store", "Visit the webshop" },
		            { "ext_profile", "My profile" },
		            { "syncing", "Syncing data..." },
		            { "website", "http://www.activekids.example/" }
		        }
		    },
		    {
		        "fr", new Dictionary<string, string>{
		            { "intro", "This is an application of a contemporary physical education curriculum for young children three to eight years old.\n" +
		                       "Its power lies in creating a rich play environment in a small space. Children are invited to move at their own level, speed and interest.\n" +
		                       "It is hard to stand still!\n" +
		                       "This application is developed by the company Active Kids.\n\nAuthors: Jan Jansen, Piet de Vries and Klaas Bakker.\n\n" +
		                       "Translation by: Anna Smit and Els Visser" },
		            { "deviceId", "Device ID" },
		            { "firstname", "Firstname" },
		            { "surname", "Surname" },
		            { "moreabout", "More about \nActive Kids" },
		            { "back", "Back" },
		            { "cancel", "Cancel" },
		            { "updatePassword", "Update password" },
		            { "save", "Save" },
                    { "extra", "Extra" },
		            { "updateProfile", "Update profile" },
		            { "personaldata", "Personal" },
		            { "changepassword", "Change password" },
		            { "newpassword", "New password" },
		            { "newpasswordconfirm", "Confirm password" },
		            { "continue", "Continue" },
		            { "organization", "Organization" },
		            { "activities", "The activities" },
		            { "readmore", "Read more" },
		            { "fullscreen", "Fullscreen" },
		            { "close", "Close" },
		            { "syranor", "Active Kids" },
		            { "curriculum", "Curriculum" },
		            { "curricula", "Curricula" },
		            { "courses", "Courses" },
		            { "course", "Course" },
		            { "lesson", "Lesson" },
		            { "aboutcurriculum", "About this Curriculum" },
		            { "lessonplans", "Lessons" },
		            { "login", "Login" },
		            { "logout", "Logout" },
		            { "logininvalid", "Login invalid" },
		            { "devicesFull", "No empty device slots available. Please remove devices from your profile page to login." },
		            { "username", "Username" },
		            { "email", "Email" },
		            { "password", "Password" },
		            { "logininproces", "Logging in" },
		            { "playvideo", "Play video" },
		            { "stopvideo", "Stop video" },
		            { "replayvideo", "Replay video" },
		            { "downloadvideo", "Download video" },
		            { "connectwifi", "Please connect to wifi" },
		            { "ext_store", "Visit the webshop" },
		            { "ext_profile", "My profile" },
		            { "syncing", "Syncing data..." },
		            { "website", "http://www.activekids.example/" }
		        }
		    },
		    {
		        "es", new Dictionary<string, string>{
		            { "intro", "ES - This is an application of a contemporary physical education curriculum for young children three to eight years old.\n" +
		                       "Its power lies in creating a rich play environment in a small space. Children are invited to move at their own level, speed and interest.\n" +
		                       "It is hard to stand still!\n" +
		                       "This application is developed by the company Active Kids.\n\nAuthors: Jan Jansen, Piet de Vries and Klaas Bakker.\n\n" +
		                       "Translation by: Anna Smit and Els Visser" },
		            { "deviceId", "Device ID" },
		            { "firstname", "Firstname" },
		            { "surname", "Surname" },
		            { "updateProfile", "Update profile" },
		            { "moreabout", "More about \nActive Kids" },
		            { "back", "Back" },
		            { "cancel", "Cancel" },
		            { "personaldata", "Personal" },
		            { "changepassword", "Change password" },
		            { "newpassword", "New password" },
		            { "newpasswordconfirm", "Confirm password" },
		            { "extra", "Extra" },
		            { "updatePassword", "Update password" },
		            { "save", "Save" },
		            { "continue", "Continue" },
		            { "organization", "Organization" },
		            { "activities", "The activities" },
		            { "readmore", "Read more" },
		            { "fullscreen", "Fullscreen" },
		            { "close", "Close" },
		            { "syranor", "Active Kids" },
		            { "curriculum", "Curriculum" },
		            { "curricula", "Curricula" },
		            { "courses", "Courses" },
		            { "course", "Course" },
		            { "lesson", "Lesson" },
		            { "aboutcurriculum", "About this Curriculum" },
		            { "lessonplans", "Lessons" },
		            { "login", "Login" },
		            { "logout", "Logout" },
		            { "logininvalid", "Login invalid" },
		            { "devicesFull", "No empty device slots available. Please remove devices from your profile page to login." },
		            { "username", "Username" },
		            { "email", "Email" },
		            { "password", "Password" },
		            { "logininproces", "Logging in" },
		            { "playvideo", "Play video" },
		            { "stopvideo", "Stop video" },
		            { "replayvideo", "Replay video" },
		            { "downloadvideo", "Download video" },
		            { "connectwifi", "Please connect to wifi" },
		            { "ext_store", "Visit the webshop" },
		            { "ext_profile", "My profile" },
		            { "syncing", "Syncing data..." },
		            { "website", "http://www.activekids.example/" }
		        }
		    }
        };

        /// <summary>
        /// Handler type for OnVideoClicked; handlers take no arguments and return nothing.
        /// </summary>
        public delegate void ClickVideoAction();

        /// <summary>
        /// Static event, so a subscriber stays referenced by this class until it unsubscribes.
        /// </summary>
        public static event ClickVideoAction OnVideoClicked;

        /// <summary>
        /// Reads Settings.Language on each call. A language change therefore affects only labels
        /// built afterwards, and views already on screen keep their text. A language code or label
        /// missing from UIlabels throws KeyNotFoundException.
        /// </summary>
        public static string LOC(string label, bool camelCase = false)
        {
            string lang = Settings.Language;

            // Writes the current language to the console on every lookup, including the many made
            // while building one page.
            Console.WriteLine("key lang: " + lang);

            if (camelCase == false)
            {
                // Returns the stored text unchanged, e.g. "Video afspelen" for label playvideo in
                // nl.
                return MELNEMEX.UIlabels[lang][label];
            }
            else
            {
                // ToTitleCase of the current culture capitalises each word, e.g. "Play video"
                // becomes "Play Video". It leaves words already written in capitals unchanged.
                return CultureInfo.CurrentCulture.TextInfo.ToTitleCase(MELNEMEX.UIlabels[lang][label]);
            }
        }
        
        /// <summary>
        /// Takes 0–255 channel values and divides them by 255 because Xamarin.Forms.Color expects
        /// 0–1. For example, COLOR(236,236,237) gives about (0.925, 0.925, 0.929).
        /// </summary>
        public static Xamarin.Forms.Color COLOR(double r, double g, double b)
        {
            return new Xamarin.Forms.Color(r/255,g/255,b/255);
        } 

        /// <summary>
        /// Only the colour channels are divided; alpha is passed on as is, so it must already be
        /// 0–1. For example, COLOR(0,0,0,0.5) is half-transparent black.
        /// </summary>
        public static Xamarin.Forms.Color COLOR(double r, double g, double b, double a)
        {
            return new Xamarin.Forms.Color(r / 255, g / 255, b / 255,a);
        }

        public static void DEBUG(Object item)
        {
        }

        /// <summary>
        /// Returns a new footer on each call, because a Xamarin.Forms view can have only one
        /// parent. EndAndExpand pushes it to the bottom of a vertical parent that has spare space.
        /// </summary>
        public static StackLayout FOOTER()
        {
            return new StackLayout 
            {
                Padding = new Thickness(20),
                VerticalOptions = LayoutOptions.EndAndExpand,
                Spacing = 4,
                BackgroundColor=COLOR(236,236,237),
                Children =
                {
                    new Label {
                        // Its text comes from LOC at build time, so the footer title follows the
                        // language set when the page is built.
                        HorizontalTextAlignment = TextAlignment.Center,
						FontSize=12,
                        Text = MELNEMEX.LOC("syranor"),
						FontAttributes=FontAttributes.Bold,
                        TextColor=COLOR(112,111,111)
					},
                    new Label {
                        HorizontalTextAlignment = TextAlignment.Center,
                        FontSize=10,
                        Text = "Jan Jansen, Piet de Vries & Klaas Bakker",
					    TextColor=COLOR(112,111,111),
                   }
                }
            };
        }

        /// <summary>
        /// An empty light-grey block; its 10-unit padding on every side gives a gap about 20 units
        /// high.
        /// </summary>
        public static StackLayout DIVIDER()
        {
            return new StackLayout
            {
                Padding = 10,
                BackgroundColor = COLOR(236, 236, 237)
            };
        }

        /// <summary>
        /// Heading block placed above a content item by CreateContentItem: bold green 16-point text
        /// on a near-white background.
        /// </summary>
        public static StackLayout CATEGORY(string text)
        {
            //Create category and category title
			var category_content = new StackLayout
			{
				Padding = 20,
                BackgroundColor=COLOR(249,249,249),
				Children = {
                    new Label { 
                        TextColor = COLOR(161,188,48),
                        FontSize = 16,
                        FontAttributes = FontAttributes.Bold,
						Text = text
                    }

				}
			};
            // Returns a new layout, so the same heading text can appear on several pages.
            return category_content;
        }

		/// <summary>
		/// Turns text with &lt;br /&gt; and &lt;blue&gt;...&lt;/blue&gt; markup into spans. Line
		/// breaks become newlines, then the text is split on each opening tag. For example, "a
		/// &lt;blue&gt;b&lt;/blue&gt; c" splits into "a " and "b&lt;/blue&gt; c", giving the spans
		/// "a " in dark blue, "b" in light blue and " c" in dark blue. Every span is 16 points.
		/// </summary>
		public static FormattedString FormatText(string text)
        {
            // Entities are decoded before splitting, so escaped tags such as &lt;blue&gt; also act
            // as markup.
            text = text.Replace("&lt;", "<").Replace("&gt;", ">").Replace("&#039;", "'");

            // Spans are added in text order, so the label shows the pieces in their original
            // sequence.
            var formattedText = new FormattedString();

            // The pattern has no regex special characters, so this splits on the literal tag. Text
            // that starts with <blue> yields an empty first piece, which becomes an empty dark
            // span.
            string[] splitText = Regex.Split(text.Replace("<br />", "\n"), "<blue>");

            foreach (string str in splitText)
            {
                // A piece that contains a closing tag began right after a <blue>. Its text before
                // the closing tag is the highlighted part.
                if (str.Contains("</blue>"))
                {
                    // Only the first two parts of this split are used below.
                    string[] splitDesc = Regex.Split(str, "</blue>");

                    formattedText.Spans.Add(new Span
                    {
                        Text = splitDesc[0],
                        FontSize = 16,
                        ForegroundColor = txt_lightblue
                    });

                    // The text after the closing tag goes back to dark blue. It is empty when the
                    // piece ends with </blue>.
                    if (splitDesc.Length != 1)
                    {
                        formattedText.Spans.Add(new Span
                        {
                            Text = splitDesc[1],
                            FontSize = 16,
                            ForegroundColor = txt_darkblue
                        });
                    }
                }
                else
                {
                    // A piece with no closing tag is all plain text. This covers the text before
                    // the first <blue> and all text without markup.
                    formattedText.Spans.Add(new Span
                    {
                        Text = str,
                        FontSize = 16,
                        ForegroundColor = txt_darkblue
                    });
                }
            }

            return formattedText;
		}
        
        /// <summary>
        /// Stacks one view per row in list order. The grey background with spacing 1 shows as thin
        /// lines between the white item blocks.
        /// </summary>
        public static StackLayout BuildStackFromContent(List<Content> content)
        {
            //Create column and headings 
			var _content = new StackLayout
			{
                BackgroundColor = COLOR(240, 240, 240),
                Spacing = 1,
			};

            foreach (var row in content)
            {
                _content.Children.Add(CreateContentItem(row));
            }

            return _content;
        }

		/// <summary>
		/// Rows are converted to Content and rendered with content_extra set, so their list items,
		/// images and videos are looked up in the ContentExtraListItem table.
		/// </summary>
		public static StackLayout BuildStackFromContentExtra(List<ContentExtra> content)
		{
			//Create column and headings 
			var _content = new StackLayout
			{
                BackgroundColor=COLOR(240, 240, 240),
                Spacing = 1,
			};

			// Rows are rendered in the order of the given list, not sorted by any index.
			foreach (var row in content)
			{
				// Converting first lets the extra rows share all the rendering code. The true flag
				// sends their list lookups to the extra table.
				_content.Children.Add(CreateContentItem(ConvertContentExtraToContent(row), true));
			}

			return _content;
		}

		/// <summary>
		/// Copies field by field from the extra names to the Content names. Content fields not set
		/// here keep their default values.
		/// </summary>
		public static Content ConvertContentExtraToContent(ContentExtra content)
		{
            return new Content
            {
                content_id = content.content_extra_id,
                content_type = content.content_extra_type,
                content_videos = ConvertContentListExtraToContentList(content.content_extra_videos),
                content_index = content.content_extra_index,
                content_titel = content.content_extra_titel,
                content_lees_meer = content.content_extra_lees_meer,
                content_tekst = content.content_extra_tekst,
                content_list_bullet = ConvertContentListExtraToContentList(content.content_extra_list_bullet),
                content_afbeeldingen = ConvertContentListExtraToContentList(content.content_extra_afbeeldingen),
                content_list_numbers = ConvertContentListExtraToContentList(content.content_extra_list_numbers)
            };
		}

		/// <summary>
		/// Keeps the input order. An empty input gives an empty list, and a null input throws
		/// NullReferenceException in the foreach.
		/// </summary>
		public static List<ContentListItem> ConvertContentListExtraToContentList(List<ContentExtraListItem> extraListItems)
        {
            List<ContentListItem> contentList = new List<ContentListItem>();

            foreach(ContentExtraListItem listItem in extraListItems)
            {
                contentList.Add(new ContentListItem
                {
                    content = listItem.content_extra,
                    content_id = listItem.content_extra_id,
                    content_url = listItem.content_extra_url,
                    content_type = listItem.content_extra_type,
                    content_parent_index = listItem.content_extra_parent_index,
                    list_index = listItem.list_index,
                    label = listItem.label,
                    poster = listItem.poster
                });
            }

            return contentList;
        }

        /// <summary>
        /// Builds one content block in this order: optional heading, video player with download and
        /// play buttons for videos, image strip for images, then a text column. Exceptions inside
        /// the try are reported through App.Capture, and the partly built layout is still returned.
        /// </summary>
        public static StackLayout CreateContentItem(Content c, bool content_extra = false)
        {
            var videos = new List<VideoContainer>();

            // Runs before the try, so a type name that is not in ContentType throws
            // ArgumentException to the caller. Enum.Parse is case-sensitive here and also accepts
            // numeric strings.
            var type = (ContentType)Enum.Parse(typeof(ContentType), c.content_type);

            var _content = new StackLayout
            {
                Spacing = 0,
                Padding = 0,
            };

            try
            {
                // A numeric string such as "42" parses to a value with no named member. Such rows
                // return null instead of a layout.
                if(!Enum.IsDefined(typeof(ContentType), type)) {
                    return null;
                }

                // Text column for body text, list rows and the read-more link; it is added last,
                // even when nothing was put in it.
                var content_right = new StackLayout
                {
                    Spacing = 0,
                    Padding = 0
                };

                //Display Category title for the following content
                if(c.content_titel != "")
                {
                    // A null title also passes the check above and reaches CATEGORY as null text.
                    _content.Children.Add(MELNEMEX.CATEGORY(c.content_titel));
                }

                /**
                * Videos
                */
                if (type == ContentType.videos)
                {
                    //Create the buttons
                    CustomButton downloadButton = new CustomButton()
                    {
                        Text = "Download video",
                    };

					// Shown only once the video file is local; its text switches between the stop
					// and replay labels as it is clicked.
					CustomButton playButton = new CustomButton()
					{
						Text = MELNEMEX.LOC("playvideo", true),
						TextColor=Color.White,
                        BackgroundColor=txt_lightblue,
                        CornerRadius=0
					};

					// Captured by the play handler, so each video block keeps its own play/stop
					// state.
					var isPlaying = false;

                    //Create the videoplayer
					VideoContainer video = new VideoContainer(c, content_extra);
					// A file already on the device shows the player and play button. Otherwise
					// only the download button is shown.
					video.IsVisible = video.VideoIsLocal();
					downloadButton.IsVisible = !video.VideoIsLocal();
					playButton.IsVisible = video.VideoIsLocal();
                    
                    //Add the videocontainer to the array videos
					videos.Add(video);

					_content.Children.Add(video);
					_content.Children.Add(downloadButton);
					_content.Children.Add(playButton);

					// The handlers reach the player by this slot rather than through the video
					// variable, because on iOS the slot is replaced after a download. The index
					// stays valid because later children are only appended.
					var vidIndex = _content.Children.IndexOf(video);

					// Each click uses a new WebClient, which is disposed in the completion handler
					// below.
					downloadButton.Clicked += (sender, e) =>
					{
						WebClient webClient = new WebClient();
						video.Download(webClient);
						// When the download finishes, the download button is hidden and the play
						// button shown. On iOS the player is first rebuilt in the same slot. A failed
						// download gives the download button back.
						webClient.DownloadDataCompleted += (vidsender, vide) =>
					   {
						   webClient.Dispose();
						   if (vide.Cancelled || vide.Error != null)
						   {
							   downloadButton.Text = "Download video";
							   downloadButton.TextColor = Color.Default;
							   downloadButton.IsEnabled = true;
							   return;
						   }
						   downloadButton.IsVisible = false;
						   if (Device.RuntimePlatform == Device.iOS)
						   {
							   // The new container is built from the same row. The play handler
							   // later copies the original container's FileSource onto whatever
							   // sits in this slot.
							   _content.Children[vidIndex] = new VideoContainer(c, content_extra);
						   }
						   playButton.IsVisible = true;
					   };
					   // The button is disabled while a download runs so that a second click
					   // cannot start another. The failure branch above re-enables it.
					   downloadButton.Text = "Downloading video";
					   downloadButton.TextColor = Color.Gray;
                       downloadButton.IsEnabled = false;
					};

                    // Toggles between playing and stopped. The first click and any click after a
                    // stop start playback; the next click stops it.
                    playButton.Clicked += (sender, e) =>
                    {
                        if (isPlaying != true)
                        {
                            // The flag is set before playback starts, so the next click always
                            // takes the stop branch.
                            isPlaying = true;
                            playButton.Text = MELNEMEX.LOC("stopvideo",true);

                            (_content.Children[vidIndex] as VideoContainer).IsVisible = true;
							(_content.Children[vidIndex] as VideoContainer).IsEnabled = true;

                            (_content.Children[vidIndex] as VideoContainer).FileSource = video.FileSource;
                            (_content.Children[vidIndex] as VideoContainer).PlayAction();
                        }
                        else
                        {
                            // Stop and StopAction are both called on the current container. After
                            // a stop, the button offers to play the video again.
                            isPlaying = false;
                            playButton.Text = MELNEMEX.LOC("replayvideo", true);
                            (_content.Children[vidIndex] as VideoContainer).Stop();
                            (_content.Children[vidIndex] as VideoContainer).StopAction();
                        }
                    };
				}

                // Body text is shown only if something other than <br /> tags remains, so "<br
                // /><br />" counts as empty. A null text throws NullReferenceException, which the
                // catch reports.
                if (c.content_tekst.Replace("<br />", "") != "")
                {
                    // The same styling is set in the list branch as well, so either body text or
                    // list rows alone make the column white and padded.
                    content_right.BackgroundColor = Color.White;
                    content_right.Spacing = 0;
                    content_right.Padding = 20;
                    content_right.Children.Add(new Label
                    {
                       FormattedText=MELNEMEX.FormatText(c.content_tekst)
                    });
                }

                //Check if content have other lists of content (bullets, numbers); extra blocks keep
                //theirs in the extra table
                var listData = content_extra ? GetContentExtraListData(c.content_id, c.content_index, type) : GetContentListData(c.content_id, c.content_index, type);
				// Lists come from the Content tables or, for extra blocks, from the
				// ContentExtraListItem table. Both are filtered by this row's id, index and type.
				if (listData.Count > 0)
				{
                    content_right.BackgroundColor = Color.White;
                    content_right.Spacing = 0;
                    content_right.Padding = 20;
                    // This stack is added even for image and video items. In that case it stays
                    // empty, apart from its 10-unit top and bottom padding.
                    var content_numbers = new StackLayout
					{
						Padding = new Thickness(0, 10),
                        Spacing = 5
					};
                    
					foreach (var r in listData)
					{
						// List items of image and video blocks are not drawn as rows. Images are
						// shown by the ImageContainer below instead.
						if (type != ContentType.afbeeldingen && type != ContentType.videos)
						{
                            // The same fixed 12×12 icon from an embedded resource marks every row,
                            // so numbered lists also show icons instead of numbers.
                            var bullet = new Image {WidthRequest = 12,HeightRequest=12,Aspect = Aspect.AspectFit, Source = ImageSource.FromResource("melnemex.icon.vink.png"),HorizontalOptions=LayoutOptions.Start,VerticalOptions=LayoutOptions.Start };
                            
                            // Horizontal row of icon and text. StartAndExpand lets the text take
                            // the remaining width and wrap.
                            var numRow = new StackLayout 
							{
                                Children = {bullet,new Label { FormattedText = MELNEMEX.FormatText(r.content),HorizontalOptions=LayoutOptions.StartAndExpand }},
                                Orientation=StackOrientation.Horizontal,
                                Spacing=15
							};
                            content_numbers.Children.Add(numRow);
						}
					}
					// Placed after the body text inside the text column.
					content_right.Children.Add(content_numbers);
				}

				//Create a link if there is
				if (c.content_lees_meer != "" && c.content_lees_meer != null)
				{
                    // A one-unit light-blue line separates the link from the content above it.
                    content_right.Children.Add(new BoxView 
                    {
                        BackgroundColor=txt_lightblue,
                        HeightRequest=1,
                        HorizontalOptions=LayoutOptions.Fill
                    });
					// The text is localised and title-cased when the block is built, so it does
					// not follow later language changes.
					var button = new Button
					{
						Text = MELNEMEX.LOC("readmore",true),
                        TextColor=txt_lightblue,
                        HorizontalOptions = LayoutOptions.Start,
                        BackgroundColor= Color.Transparent,
                        BorderColor=Color.Transparent
					};
					button.Clicked += (sender, e) =>
				    {
						// Opens the link outside the app through the platform URI handler; a link
						// that is no absolute URI opens nothing.
						if (Uri.TryCreate(c.content_lees_meer, UriKind.Absolute, out Uri uri))
							Device.OpenUri(uri);
				    };
					// The link is the last child of the text column.
					content_right.Children.Add(button);
				}

                // The image list is queried from Realm again here rather than reusing listData. It
                // sits above the text column because it is added to the outer stack first.
                if (type == ContentType.afbeeldingen)
                {
                    //Create scrollable stack with images
                    if(!(content_extra))
                    {
                        // Normal rows read their images from the ContentListItem table.
                        _content.Children.Add(new ImageContainer(GetContentListData(c.content_id, c.content_index, type)));
                    }
                    else
                    {
                        // Extra rows read their images from the ContentExtraListItem table,
                        // already mapped to ContentListItem.
                        _content.Children.Add(new ImageContainer(GetContentExtraListData(c.content_id, c.content_index, type)));
                    }
                }

                // Added even when empty. Its padding stays 0 in that case, so it takes up no
                // visible space.
                _content.Children.Add(content_right);

            }
            catch(Exception e)
            {
                // Reports the exception and falls through, so the caller gets whatever children
                // were added before it.
                App.Capture(e);
            }

            return _content;
        }

        /// <summary>
        /// Uses the default Realm configuration. The type is matched by its enum name as text, the
        /// items are sorted by list_index, and ToList loads the results into a plain list.
        /// </summary>
        public static List<ContentListItem> GetContentListData(int content_id, int content_parent_index, ContentType type)
        {
            // All three filters must match, so items from another parent index of the same content
            // id are excluded.
            return Realm.GetInstance().All<ContentListItem>().Where(l => l.content_id == content_id && l.content_type == type.ToString() && l.content_parent_index == content_parent_index).OrderBy(l => l.list_index).ToList();
        }

		/// <summary>
		/// Same query as GetContentListData but on the extra table. Its results are mapped so that
		/// callers handle one item type.
		/// </summary>
		public static List<ContentListItem> GetContentExtraListData(int content_extra_id, int content_extra_parent_index, ContentType type)
		{
            // Sorted by list_index before mapping, so the returned order matches
            // GetContentListData.
            List<ContentExtraListItem> list = Realm.GetInstance().All<ContentExtraListItem>().Where(l => l.content_extra_id == content_extra_id && l.content_extra_type == type.ToString() && l.content_extra_parent_index == content_extra_parent_index).OrderBy(l => l.list_index).ToList();
			// Copies each field into a new ContentListItem. The returned items are new objects,
			// not the stored Realm rows.
			return list.Select(x => new ContentListItem { content_id=x.content_extra_id,list_index=x.list_index,content_parent_index=x.content_extra_parent_index,content_type=x.content_extra_type, content = x.content_extra, label = x.label, poster = x.poster, content_url=x.content_extra_url }).ToList();
		}

        /// <summary>
        /// Typed as a plain Label so that callers need not reference the ConnectionLabel type.
        /// </summary>
        public static Xamarin.Forms.Label ConnectionLabel()
        {
            return new ConnectionLabel();
        }
        
        /// <summary>
        /// Runs the action on each item in enumeration order at once. A null sequence throws
        /// NullReferenceException.
        /// </summary>
        public static void Each<T>(IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items)
                action(item);
        }
    }
}
