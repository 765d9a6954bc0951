/*
 * Shows a popup that records why a follow-up step for the selected client account is skipped,
 * saves that reason to the server and moves navigation to the next step. The shared
 * InfoData.StatusPage picks both the step being saved and the page pushed next, running Order,
 * Expiry, Seeding, Complain, Collection, after which it becomes None. For Expiry, Seeding and
 * Complain, the constructor saves a fixed note at once without showing the frame. Other steps wait
 * for SendSkipReason, which checks a typed note when the editor type is set or sends the recorded
 * clip when the voice type is set. Every save goes through SkipButton, which posts the follow-up
 * and reports success as a bool.
 */
using DebtCollectionApp.Models;
using DebtCollectionApp.Services;
using DebtCollectionApp.Utility;
using Plugin.AudioRecorder;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DebtCollectionApp.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class SkipReasonPopup : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// Play_Clicked and SkipButton both read this recorder's last recording, one by path and
        /// one by stream.
        /// </summary>
        AudioRecorderService recorder;
        AudioPlayer player;
        /// <summary>
        /// Read by the timer callback on every tick; once false, the next tick returns false and
        /// the timer ends.
        /// </summary>
        private bool isTimerRunning;
        /// <summary>
        /// Elapsed time shown while recording; seconds roll into minutes at 60 and both restart at
        /// zero on each new recording.
        /// </summary>
        private int seconds;
        private int minutes;

        private bool isBusy;
        private readonly ServicessClient services;


        public SkipReasonPopup()
        {
            InitializeComponent();
            try
            {
                // The client must exist before PreventShowPopup runs, since that method may call
                // SkipButton, which posts through it.
                services = new ServicessClient();
                // Not awaited: it runs until its first await, and the constructor goes on while
                // the save and navigation finish later.
                PreventShowPopup();

                if (Device.RuntimePlatform == Device.iOS)
                {
                    // Adds a top padding of 28 (25 + 3) units on iOS only.
                    Padding = new Thickness(0, 25 + 3, 0, 0);
                }


                // Recording ends by itself after 15 seconds in total or after 2 seconds of
                // silence, whichever comes first; that ending completes the task awaited in
                // Record_Clicked.
                recorder = new AudioRecorderService
                {
                    StopRecordingAfterTimeout = true,
                    TotalAudioTimeout = TimeSpan.FromSeconds(15),
                    AudioSilenceTimeout = TimeSpan.FromSeconds(2)
                };

                player = new AudioPlayer();
                // Registered once here, so each playback end resets the time labels through
                // Finish_Playing.
                player.FinishedPlaying += Finish_Playing;
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Saves a fixed note automatically for Expiry, Seeding and Complain, with the input frame
        /// hidden; Collection, Order or any other value matches no case, so the frame stays visible
        /// for SendSkipReason. Unlike SendSkipReason, a failed save here closes the popup instead
        /// of keeping it open.
        /// </summary>
        async void PreventShowPopup()
        {
            switch (InfoData.StatusPage)
            {
                case StatusPage.Expiry:
                    FramePopup.IsVisible = false;
                    // The fixed note becomes part of the Notes field that SkipButton sends, as
                    // "Skip Note: No Expiry".
                    NoteEditor.Text = "No Expiry";

                    if (!await SkipButton(StatusPage.Expiry, (int)SelectedType.Client_Expiry))
                    {
                        await Navigation.PopPopupAsync(true);
                        break;
                    }
                    // After a save the order is: confirm, drop the current step's page from the
                    // stack, advance the shared status, push the next step's page, then close the
                    // popup.
                    await Application.Current.MainPage.DisplayAlert("Successfully", "Saved Successfully ", "Ok");

                    NavigationExtenstions.RemovePagefromStack(Application.Current.MainPage.Navigation, "FllowupExpiryPage");

                    InfoData.StatusPage = StatusPage.Seeding;

                    await Application.Current.MainPage.Navigation.PushAsync(new Pages.TapPages.FollowupSeedingPage());

                    await Navigation.PopPopupAsync(true);


                    break;
                case StatusPage.Seeding:
                    FramePopup.IsVisible = false;
                    NoteEditor.Text = "No Seeding";

                    if (!await SkipButton(StatusPage.Seeding, (int)SelectedType.Client_Seeding))
                    {
                        await Navigation.PopPopupAsync(true);
                        break;
                    }

                    await Application.Current.MainPage.DisplayAlert("Successfully", "Saved Successfully ", "Ok");

                    NavigationExtenstions.RemovePagefromStack(Application.Current.MainPage.Navigation, "FollowupSeedingPage");


                    InfoData.StatusPage = StatusPage.Complain;

                    await Application.Current.MainPage.Navigation.PushAsync(new Pages.TapPages.FollowupComplainPage());

                    await Navigation.PopPopupAsync(true);


                    break;
                case StatusPage.Complain:
                    FramePopup.IsVisible = false;
                    NoteEditor.Text = "No Complain";

                    if (!await SkipButton(StatusPage.Complain, (int)SelectedType.Client_Complain))
                    {
                        await Navigation.PopPopupAsync(true);
                        break;
                    }

                    await Application.Current.MainPage.DisplayAlert("Successfully", "Saved Successfully ", "Ok");


                    InfoData.StatusPage = StatusPage.Collection;

                    NavigationExtenstions.RemovePagefromStack(Application.Current.MainPage.Navigation, "FollowupComplainPage");


                    await Application.Current.MainPage.Navigation.PushAsync(new Pages.TapPages.CollectionPage());

                    await Navigation.PopPopupAsync(true);


                    break;

            }
        }

        private void Finish_Playing(object sender, EventArgs e)
        {
            lblSeconds.Text = "00";
            lblMinutes.Text = "00";
        }

        /// <summary>
        /// Starts only when nothing is recording, so a tap during a recording does nothing. The
        /// counters are reset, a one-second UI timer counts up, and the handler then waits for the
        /// recording to end before resetting the display.
        /// </summary>
        private async void Record_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (recorder.IsRecording == false)
                {
                    seconds = 0;
                    minutes = 0;
                    isTimerRunning = true;
                    statusRecoding.Text = "Start Recording...";
                    Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                    {

                        seconds++;
                        // Pads one digit to two: 7 gives "07", while 12 stays "12".
                        if (seconds.ToString().Length == 1)
                        {
                            lblSeconds.Text = "0" + seconds.ToString();
                        }
                        else
                        {
                            lblSeconds.Text = seconds.ToString();

                        }
                        // At 60 the seconds wrap: minutes goes up by one and the seconds label
                        // shows 00 again, so 00:59 is followed by 01:00.
                        if (seconds == 60)
                        {
                            minutes++;
                            seconds = 0;
                            if (minutes.ToString().Length == 1)
                            {
                                lblMinutes.Text = "0" + minutes.ToString();
                            }
                            else
                            {
                                lblMinutes.Text = minutes.ToString();
                            }
                            lblSeconds.Text = "00";
                        }
                        return isTimerRunning; // runs again, or false to stop
                    });
                    // StartRecording returns a task that completes when recording ends, so
                    // awaiting it twice keeps this handler suspended until a stop or timeout, then
                    // the timer is stopped.
                    await await recorder.StartRecording();
                    StopRecording();
                }

            }
            catch (Exception ex)
            {
                // A failure while starting or waiting still stops the timer and resets the labels.
                StopRecording();
            }
        }

        /// <summary>
        /// Resets the display first, then ends the recording; the waiting Record_Clicked handler
        /// then resumes and resets the display again.
        /// </summary>
        private async void Stop_Clicked(object sender, EventArgs e)
        {
            try
            {

                StopRecording();
                await recorder.StopRecording(true);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Changes only the display and the timer flag; the recorder itself is stopped separately,
        /// by Stop_Clicked or by its own timeouts.
        /// </summary>
        private void StopRecording()
        {
            isTimerRunning = false;
            statusRecoding.Text = "Stop Recording...";
            lblSeconds.Text = "00";
            lblMinutes.Text = "00";

        }

        private void Play_Clicked(object sender, EventArgs e)
        {
            try
            {
                var filePath = recorder.GetAudioFilePath(); // get the recorder temp stored file
                // A null path means no recording is available, and the tap is ignored.
                if (filePath != null)
                {
                    // Stops the recording timer and clears the labels before playback; they stay
                    // at 00 until Finish_Playing sets them again.
                    StopRecording();
                    player.Play(filePath);
                    statusRecoding.Text = "Play Recording...";
                }
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// These overrides only forward to PopupPage, so the popup keeps the library's default
        /// appearing, animation, back-button and background behaviour.
        /// </summary>
        protected override void OnAppearing()
        {

            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }


        protected override void OnAppearingAnimationBegin()
        {
            base.OnAppearingAnimationBegin();
        }

        protected override void OnAppearingAnimationEnd()
        {
            base.OnAppearingAnimationEnd();
        }

        protected override void OnDisappearingAnimationBegin()
        {
            base.OnDisappearingAnimationBegin();
        }

        protected override void OnDisappearingAnimationEnd()
        {
            base.OnDisappearingAnimationEnd();
        }

        protected override Task OnAppearingAnimationBeginAsync()
        {
            return base.OnAppearingAnimationBeginAsync();
        }

        protected override Task OnAppearingAnimationEndAsync()
        {
            return base.OnAppearingAnimationEndAsync();
        }

        protected override Task OnDisappearingAnimationBeginAsync()
        {
            return base.OnDisappearingAnimationBeginAsync();
        }

        protected override Task OnDisappearingAnimationEndAsync()
        {
            return base.OnDisappearingAnimationEndAsync();
        }
        protected override bool OnBackButtonPressed()
        {
            return base.OnBackButtonPressed();
        }

        /// <summary>
        /// Saves the user's skip reason for the current step. IsBusy makes a second tap do nothing
        /// while the first save is still awaiting; it is cleared after the short-note warning and
        /// again at the end.
        /// </summary>
        private async void SendSkipReason(object sender, EventArgs e)
        {
            if (!IsBusy)
            {
                IsBusy = true;
                if (SkipReasonVM.IsEditorType)
                {
                    // A trailing space is added to the note that is sent; the length check counts
                    // only the typed letters.
                    NoteEditor.Text = NoteEditor.Text + " ";
                    // Example: a note of 29 letters plus the added space trims back to 29 and is
                    // refused, while 30 letters pass.
                    if (NoteEditor is null || NoteEditor.Text.Trim().Length < 30)
                    {
                        await Application.Current.MainPage.DisplayAlert("Note", "Please fill a full note at least 30 letters", "Ok");

                        IsBusy = false;
                        return;
                    }
                }



                // Each step saves with its own follow-up type; on failure the case breaks and the
                // popup stays open. A status that matches no case, such as None, saves nothing.
                switch (InfoData.StatusPage)
                {

                    // Collection is the last step: after saving, both the Complain and Collection
                    // pages are removed, the status becomes None and no new page is pushed.
                    case StatusPage.Collection:

                        if (!await SkipButton(StatusPage.Collection, (int)SelectedType.Client_Collection))
                            break;

                        await Application.Current.MainPage.DisplayAlert("Successfully", "Saved Successfully ", "Ok");

                        NavigationExtenstions.RemovePagefromStack(Application.Current.MainPage.Navigation, "FollowupComplainPage");

                        NavigationExtenstions.RemovePagefromStack(Application.Current.MainPage.Navigation, "CollectionPage");
                        InfoData.StatusPage = StatusPage.None;

                        await Navigation.PopPopupAsync(true);



                        break;
                    // Order is handled only here, not in PreventShowPopup, so it always waits for
                    // the user's reason; the step after it is Expiry.
                    case StatusPage.Order:

                        if (!await SkipButton(StatusPage.Order, (int)SelectedType.Client_Order))
                            break;

                        await Application.Current.MainPage.DisplayAlert("Successfully", "Saved Successfully ", "Ok");

                        NavigationExtenstions.RemovePagefromStack(Application.Current.MainPage.Navigation, "OrderPage");

                        InfoData.StatusPage = StatusPage.Expiry;

                        await Application.Current.MainPage.Navigation.PushAsync(new Pages.TapPages.FllowupExpiryPage());

                        await Navigation.PopPopupAsync(true);


                        break;
                    case StatusPage.Expiry:

                        if (!await SkipButton(StatusPage.Expiry, (int)SelectedType.Client_Expiry))
                            break;

                        await Application.Current.MainPage.DisplayAlert("Successfully", "Saved Successfully ", "Ok");

                        NavigationExtenstions.RemovePagefromStack(Application.Current.MainPage.Navigation, "FllowupExpiryPage");


                        InfoData.StatusPage = StatusPage.Seeding;

                        await Application.Current.MainPage.Navigation.PushAsync(new Pages.TapPages.FollowupSeedingPage());

                        await Navigation.PopPopupAsync(true);


                        break;
                    case StatusPage.Seeding:

                        if (!await SkipButton(StatusPage.Seeding, (int)SelectedType.Client_Seeding))
                            break;

                        await Application.Current.MainPage.DisplayAlert("Successfully", "Saved Successfully ", "Ok");

                        NavigationExtenstions.RemovePagefromStack(Application.Current.MainPage.Navigation, "FollowupSeedingPage");


                        InfoData.StatusPage = StatusPage.Complain;

                        await Application.Current.MainPage.Navigation.PushAsync(new Pages.TapPages.FollowupComplainPage());

                        await Navigation.PopPopupAsync(true);


                        break;
                    // Complain leads to CollectionPage, whose own skip lands in the Collection
                    // case above.
                    case StatusPage.Complain:

                        if (!await SkipButton(StatusPage.Complain, (int)SelectedType.Client_Complain))
                            break;

                        await Application.Current.MainPage.DisplayAlert("Successfully", "Saved Successfully ", "Ok");
                        InfoData.StatusPage = StatusPage.Collection;
                        NavigationExtenstions.RemovePagefromStack(Application.Current.MainPage.Navigation, "FollowupComplainPage");


                        await Application.Current.MainPage.Navigation.PushAsync(new Pages.TapPages.CollectionPage());

                        await Navigation.PopPopupAsync(true);


                        break;

                }
            }
            // Reached after every case, whether the save succeeded, failed or matched nothing.
            IsBusy = false;
        }
        protected override bool OnBackgroundClicked()
        {
            return base.OnBackgroundClicked();
        }

        #region Filter

        /// <summary>
        /// Builds the follow-up as query-string fields, posts it with or without an audio
        /// attachment, and returns true only for a non-null result whose status is true. Any
        /// exception or a false status falls through to the error alert, so callers handle only the
        /// false return and show no error of their own.
        /// </summary>
        private async Task<bool> SkipButton(StatusPage statusPage, int followUpType)
        {


            try
            {
                // The note is URL-escaped. Every date uses MM/dd/yyyy with the device's local time.
                string query = $"?model.Id=0" +
                               $"&model.GroupId=" + InfoData.userData.Privilage.GroupId +
                               $"&model.BranchId=" + InfoData.userData.Privilage.BranchId +
                               $"&model.OfficeId=" + InfoData.userData.Privilage.OfficeId +
                               $"&model.ArpAccountId=" + InfoData.ClientAccountSelected.id +
                               $"&model.FollowupDate=" + DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture) +

                               $"&model.FollowupType={followUpType}" +
                               $"&model.ReminderDate=" + DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture) +
                               $"&model.Notes=" + Uri.EscapeDataString("Skip Note: " + NoteEditor.Text) +

                               $"&model.CreatedBy=" + InfoData.userData.UserId +
                               $"&model.CreationDate=" + DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);


                // Callers go on to the next step only when the server confirms the save; otherwise
                // the error is shown and the popup's page stays.
                ReseltFromCollection result = new ReseltFromCollection();
                // With the voice type, the last recording is read fully into bytes and sent as one
                // file named SkipMessage; otherwise the same request goes with no file.
                if (SkipReasonVM.IsVoiceType)
                {
                    // The Key is the local time in MM/dd/yyyy hh:mm:ss with slashes, colons and
                    // the space turned into underscores, giving the shape MM_dd_yyyy_hh_mm_ss; hh
                    // is the 12-hour clock, and this format uses the current culture, unlike the
                    // query dates.
                    var voiceRecord = new Models.AttachmentModel()
                    {
                        fileName = "SkipMessage",
                        Key = DateTime.Now.ToString("MM/dd/yyyy hh:mm:ss").Replace("/", "_").Replace(":", "_").Replace(" ", "_"),
                        pathFile = ReadAllBytes(recorder.GetAudioFileStream())
                    };
                    result = await services.PostFileAsyncWithOneFile<ReseltFromCollection>(AppContent.Post_CreateFollowup + query, null, voiceRecord);
                }
                else
                {
                    result = await services.PostFileAsyncWithOneFile<ReseltFromCollection>(AppContent.Post_CreateFollowup + query, null, null);
                }
                if (result != null && result.status)
                    return true;
            }
            catch (Exception ex)
            {

            }
            // Reached only on failure, since a successful save returns earlier.
            await Application.Current.MainPage.DisplayAlert("Erorr", "Saved Erorr ", "Ok");
            return false;
        }
        /// <summary>
        /// Returns the whole buffer of a MemoryStream at once, because ToArray ignores its
        /// position. Any other stream is copied from its current position to the end. The stream is
        /// not disposed here. A null stream throws, and SkipButton catches that and reports a
        /// failed save.
        /// </summary>
        public byte[] ReadAllBytes(Stream instream)
        {
            if (instream is MemoryStream)
                return ((MemoryStream)instream).ToArray();

            using (var memoryStream = new MemoryStream())
            {
                instream.CopyTo(memoryStream);
                return memoryStream.ToArray();
            }
        }
        #endregion Filter






    }
}
