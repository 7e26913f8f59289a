/*
 * Shows campaign locations near a point as a list and, on iOS, as a map the user can switch to. A
 * search starts from a geocoded typed address or from the device GPS position, and both paths end
 * in GetLocations. GetLocations asks for campaigns within 50 miles and, on the UI thread, refills
 * the shared campFinders collection, which backs the list, and then redraws the map pins from it.
 * The activity indicator goes on before each lookup and off when its callback returns, and the GPS
 * and map toolbar actions do nothing while it runs. Picking a row or a pin opens a detail page
 * that receives the last search center.
 */
using TorbeZa.Common;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace TorbeZa.Views
{
    public partial class FindLocationsView : ContentPage
    {
        /// <summary>
        /// Center of the most recent search and whether there was one, set only in GetLocations;
        /// detail pages and map recentering use it, so they follow the last search even when it
        /// was by typed address.
        /// </summary>
        double lat, lon;
        bool searched;
        /// <summary>
        /// Replaced by a new instance each time the map view is shown, so code must always go
        /// through this field and never hold an older reference.
        /// </summary>
        Map map = new Map();
        /// <summary>
        /// One instance, cleared and refilled but never replaced, so the list binding and
        /// PopulateMap always read the same results.
        /// </summary>
        ObservableCollection<CampaignFinder> campFinders = new ObservableCollection<CampaignFinder>();
        /// <summary>
        /// Limits the automatic GPS search to the first appearance of the page.
        /// </summary>
        bool first = true;
        /// <summary>
        /// True while the list is visible; the toggle handler reads it and then flips it.
        /// </summary>
        bool listShown = true;
        /// <summary>
        /// Decides whether the user location marker is turned on when the map is rebuilt.
        /// </summary>
        bool searchedByGps = true;

        public FindLocationsView()
        {
            InitializeComponent();
            SetThemeColors();
            lstStores.RowHeight = 70;
            lstStores.ItemSelected += HandleItemSelected;

            //add map
            stack.Children.Insert(0, map);

            //set up search
            searchBar.SearchButtonPressed += (o, e) =>
            {
                // An address search does not center on the device, so the user marker is hidden.
                searchedByGps = false;
                map.IsShowingUser = false;

                SetIndicator(true);
                Geocoder.LocateViaGoogle(searchBar.Text, (r) =>
                {
                    // The callback may arrive off the UI thread; control changes are marshalled
                    // to it.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        labelGpsNotFound.IsVisible = false;
                        // An expired login clears the user after the alert and skips the search.
                        if (r.LoginRequired == true)
                        {
                            SetIndicator(false);
                            DisplayAlert(Consts.AlertHeaderError, Consts.AlertMessageErrorCreds, Consts.AlertMessageButtonOK);
                            App.InvalidateUser();
                            return;
                        }
                        else if (r.NotConnected == true)
                        {
                            SetIndicator(false);
                            DisplayAlert(Consts.AlertHeaderError, Consts.AlertMessageErrorConnecting, Consts.AlertMessageButtonOK);
                            return;
                        }

                        // A geocoder error and a missing result are both reported as address not
                        // found.
                        if (r.Error != null || r.Result == null)
                        {
                            SetIndicator(false);
                            DisplayAlert(Consts.AlertHeaderError, Consts.AlertMessageGPSAddressNotFound, Consts.AlertMessageButtonOK);
                            return;
                        }

                        // The indicator stays on until the GetLocations callback turns it off.
                        SetIndicator(true);
                        GetLocations(r.Result.Latitude, r.Result.Longitude);
                    });
                });
            };

            //GPS search button
            ToolbarItems.Add(new ToolbarItem("GPS Search", Consts.IconGPS, () =>
            {
                // Ignores the tap while a lookup is still running.
                if (activityIndicator.IsRunning)
                    return;

                // Clears the typed address because the new center will be the device position.
                searchBar.Text = string.Empty;
                labelGpsNotFound.IsVisible = false;
                // If location is unavailable, an alert is shown and the previous results and
                // center are kept.
                if (!App.CanGetLocation())
                {
                    DisplayAlert(Consts.AlertHeaderError, Consts.AlertMessageGPSNotAvail, Consts.AlertMessageButtonOK);
                    return;
                }

                searchedByGps = true;
                map.IsShowingUser = true;
                GetLocationsByGps();
            }));

            //map toggle
            var tb = new ToolbarItem();
            tb.Text = "Map View";
            tb.Icon = new FileImageSource { File = Consts.IconMap };
            // The map starts hidden on a wide default region, the same one the toggle uses before
            // any search.
            map.IsVisible = false;
            map.MoveToRegion(MapSpan.FromCenterAndRadius(
                    new Position(44.5, -103.5), Distance.FromMiles(1200)));
            listShown = true;
            map.IsShowingUser = true;

            tb.Clicked += (o, e) =>
            {
                if (activityIndicator.IsRunning)
                    return;

                if (listShown)
                {
                    // The old map is removed and a new one is inserted at the top of the stack,
                    // then given pins rebuilt from campFinders.
                    stack.Children.Remove(map);
                    map = new Map();
                    stack.Children.Insert(0, map);
                    map.IsVisible = true;
                    PopulateMap(campFinders);
                    // The user marker is turned on only when the last search came from GPS.
                    if (searchedByGps)
                        map.IsShowingUser = true;

                    tb.Text = "List View";
                    lstStores.IsVisible = false;
                    tb.Icon = new FileImageSource { File = Consts.IconList };
                    map.IsVisible = true;
                    // Centers on the last search point with the same 50-mile radius used for the
                    // campaign query; before any search, on the wide default region.
                    map.MoveToRegion(searched ? MapSpan.FromCenterAndRadius(
                        new Position(lat, lon), Distance.FromMiles(50)) : MapSpan.FromCenterAndRadius(
                        new Position(44.5, -103.5), Distance.FromMiles(1200)));
                    
                }
                else
                {
                    tb.Text = "Map View";
                    tb.Icon = new FileImageSource { File = Consts.IconMap };
                    lstStores.IsVisible = true;
                    map.IsVisible = false;
                }
                // Flipped after both branches so each of them tests the state from before the
                // click.
                listShown = !listShown;
            };


            // The toggle is added only on iOS, so on other platforms the map stays hidden and only
            // the list is shown.
            if (Device.OS == TargetPlatform.iOS)
                ToolbarItems.Add(tb);
        }

        void SetThemeColors()
        {
            activityIndicator.Color = App.ActivityIndicatorColor;
        }

        void HandleItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection lets the same row be picked again; it raises this event again
            // with a null item, which the check below skips.
            lstStores.SelectedItem = null; // de-select the row

            var finder = e.SelectedItem as CampaignFinder;
            if (finder != null)
            {
                // Passes the last search center, which is not necessarily the device position.
                Navigation.PushAsync(new MerchantDetailsView(finder, lat, lon));
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (first)
            {
                first = false;
                // When location is unavailable on the first appearance, nothing is searched and no
                // message is shown, and because first is already false this is not retried.
                if (!App.CanGetLocation())
                    return;
                GetLocationsByGps();
            }
        }

        /// <summary>
        /// Exceptions are caught here because an async void method has no caller to receive them.
        /// On success the indicator is turned off by the GetLocations callback; on the other paths
        /// it is turned off here.
        /// </summary>
        async void GetLocationsByGps()
        {
            try
            {
                searchedByGps = true;
                SetIndicator(true);
                // An exception while getting the position is shown as no GPS location.
                await App.GetPosition();
                if (App.CurrentPosition != null)
                {
                    labelGpsNotFound.IsVisible = false;
                    GetLocations(App.CurrentPosition.Latitude, App.CurrentPosition.Longitude);
                }
                else
                {
                    SetIndicator(false);
                    labelGpsNotFound.IsVisible = true;
                    labelGpsNotFound.Text = Consts.MessageFindLocationsNoGps;
                }
            }
            catch
            {
                SetIndicator(false);
                labelGpsNotFound.IsVisible = true;
                labelGpsNotFound.Text = Consts.MessageFindLocationsNoGps;
            }
            
        }

        /// <summary>
        /// Copies the items into the existing collection so the bound list sees the change.
        /// </summary>
        void PopulateList(List<CampaignFinder> cfs)
        {
            campFinders.Clear();
            foreach (var cf in cfs)
            {
                campFinders.Add(cf);
            }
        }

        /// <summary>
        /// Every item must have Lat and Lon set, because reading Value on a null nullable throws.
        /// </summary>
        void PopulateMap(ObservableCollection<CampaignFinder> cfs)
        {
            map.Pins.Clear();
            foreach (var cf in cfs)
            {
                var pin = new Pin();
                pin.Address = cf.Address;
                pin.Label = cf.ShortName;
                pin.Position = new Position(cf.Lat.Value, cf.Lon.Value);
                pin.Type = PinType.Place;
                // Each handler captures its own cf, while lat and lon are read at click time, so a
                // pin opens with whatever search center is current when it is clicked.
                pin.Clicked += (sender, e) =>
                {
                    if (cf != null)
                    {
                        Navigation.PushAsync(new MerchantDetailsView(cf, lat, lon));
                    }
                };
                map.Pins.Add(pin);
            }
        }

        /// <summary>
        /// Stores the center first and clears the old results at once, so the list is empty while
        /// the 50-mile query runs.
        /// </summary>
        void GetLocations(double latitude, double longitude)
        {
            lat = latitude;
            lon = longitude;
            searched = true;
            campFinders.Clear();
            DataLayer.GetCampaignsByDistance(latitude, longitude, 50, (x) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                    {
                        SetIndicator(false);
                        // An expired login only stops the spinner and leaves the list empty, with
                        // no alert.
                        if (x.LoginRequired == true)
                        {
                            return;
                        }
                        if (x.Result != null && x.Result.Count() > 0)
                        {
                            labelGpsNotFound.IsVisible = false;
                            PopulateList(x.Result);
                            PopulateMap(campFinders);
                        }
                        else
                        {
                            labelGpsNotFound.IsVisible = true;
                            labelGpsNotFound.Text = Consts.MessageFindLocationsNoneFound;
                        }
                        // Assigns the same collection each time; the first assignment binds it to
                        // the list.
                        lstStores.ItemsSource = campFinders;

                        // Recenters only a visible map; a hidden map is recentered when the toggle
                        // shows it.
                        if (map.IsVisible)
                        {
                            map.MoveToRegion(
                                MapSpan.FromCenterAndRadius(
                                    new Position(lat, lon), Distance.FromMiles(50)));
                        }

                    });
            });
        }

        /// <summary>
        /// IsRunning doubles as the busy flag that the toolbar handlers test.
        /// </summary>
        void SetIndicator(bool isOn)
        {
            activityIndicator.IsRunning = isOn;
            activityIndicator.IsVisible = isOn;
        }
    }
}
