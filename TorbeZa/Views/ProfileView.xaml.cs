/*
 * Lets the user view and edit a stored profile. Each time the page appears, the profile is fetched
 * and copied into the fields. Save builds a new UserProfile from the fields, cuts the gender to
 * one letter, sends it, and shows an alert for success, an expired login or a failure. Both
 * callbacks do their UI work on the main thread.
 */
using TorbeZa.Common;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace TorbeZa.Views
{
    public partial class ProfileView : ContentPage
    {
        /// <summary>
        /// Holds the last profile fetched in OnAppearing.
        /// </summary>
        UserProfile userProfile;
        UserProfile beforeEditUP;
        /// <summary>
        /// Picker indices follow this list (0 blank, 1 Male, 2 Female), and OnAppearing maps the
        /// stored gender back to these same indices.
        /// </summary>
        public List<string> genderList = new List<string> { " ", "Male", "Female" };
        bool once = false;

        public ProfileView()
        {
            InitializeComponent();
            SetThemeColors();
            
            foreach (string s in genderList)
            {
                genderPicker.Items.Add(s);
            }

            // Android uses the smaller font size for these two fields, and all other platforms use
            // 18.
            if (Device.OS == TargetPlatform.Android)
            {
                birthDate.FontSize = 14;
                labelGender.FontSize = 14;
            }
            else
            {
                birthDate.FontSize = 18;
                labelGender.FontSize = 18;
            }

            btnSave.Clicked += BtnSave_Clicked;
            lastName.Tapped += Cell_Tapped;
            firstName.Tapped += Cell_Tapped;
            emailEntry.Tapped += Cell_Tapped;
            zipEntry.Tapped += Cell_Tapped;
        }

        void SetThemeColors()
        {
            btnSave.BackgroundColor = App.ButtonColor;
        }
        void Cell_Tapped(object sender, EventArgs e)
        {

        }

        private void BtnSave_Clicked(object sender, EventArgs e)
        {
            UserProfile up = new UserProfile();
            up.DateOfBirth = dobPicker.Date;
            up.LastName = lastName.Text;
            up.FirstName = firstName.Text;
            up.ZipCode = zipEntry.Text;
            up.Email = emailEntry.Text;
            // With no selection (index -1), the blank entry " " is used.
            up.Gender = genderPicker.SelectedIndex >= 0 ? genderList[genderPicker.SelectedIndex] : genderList[0];
            // "Male" becomes "M" and "Female" becomes "F"; " " has length 1, so it is stored as is
            // and read back as blank.
            if (up.Gender.Length > 1)
            {
                up.Gender = up.Gender.Substring(0, 1);
            }

            DataLayer.SaveUserProfile(
                    up.FirstName, up.LastName,
                    up.DateOfBirth, up.Gender,
                    up.Email, up.ZipCode, true, (r) => Device.BeginInvokeOnMainThread(() =>
            {
                if (r.LoginRequired == true)
                {
                    DisplayAlert(Consts.AlertHeaderError, Consts.AlertMessageErrorCreds, Consts.AlertMessageButtonOK);
                    App.InvalidateUser();
                    return;
                }
                else if (r.Error != null || r.NotConnected == true || r.Result == null)
                {
                    DisplayAlert(Consts.AlertHeaderError, Consts.AlertMessageErrorConnecting, Consts.AlertMessageButtonOK);
                    return;
                }
                DisplayAlert(Consts.AlertHeaderSaved, Consts.AlertMessageProfileSaved, Consts.AlertMessageButtonOK);
            }));
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Runs on every appearance, so any unsaved edits are replaced by the stored profile
            // when the page returns.
            // The callback may arrive off the UI thread, so the fields are filled on it.
            DataLayer.GetUserProfile((x) => Device.BeginInvokeOnMainThread(() =>
                {
                    // A null result leaves the fields as they were.
                    if (x.Result != null)
                    {
                        userProfile = x.Result;
                        lastName.Text = userProfile.LastName;
                        firstName.Text = userProfile.FirstName;
                        // A blank gender (the stored " ") is shown blank; any other than "M", in any
                        // case, is shown as Female.
                        genderPicker.SelectedIndex = string.IsNullOrWhiteSpace(userProfile.Gender) ? 0 : (userProfile.Gender.ToUpper() == "M") ? 1 : 2;
                        // A missing birth date shows today's date, so saving without changing it
                        // stores today.
                        dobPicker.Date = userProfile.DateOfBirth.HasValue ? userProfile.DateOfBirth.Value : DateTime.Now;
                        emailEntry.Text = userProfile.Email;
                        zipEntry.Text = userProfile.ZipCode;
                    }
                }));
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
        }
    }
}
