/*
 * Shows one relprev record from the page's view model: it sizes and shows the attachment list, and
 * fills three fixed label slots with the newest comments. The view model comes from the XAML
 * binding context. OnAppearing reads it to draw the page. The comment handler sends the text to
 * the web service, swaps in the returned record and redraws the slots. An IsLoading flag on the
 * view model makes the handler return at once while a send is under way.
 */
using BrileRen.Lang;
using System;
using Xamarin.Forms;
using BrileRen.ViewModels;
using BrileRen.Services;
using BrileRen.Util;
using System.Collections.Generic;
using BrileRen.Models;

namespace BrileRen.Views
{
	public partial class ShowRelprevPage : ContentPage
	{
		ShowRelprevPageViewModel viewModel;

		public ShowRelprevPage()
		{
			InitializeComponent();

			// BindingContext is expected to be set by the XAML during InitializeComponent; this
			// cast must come after it, or viewModel stays null and OnAppearing throws.
			viewModel = (ShowRelprevPageViewModel)BindingContext;

			NavigationPage.SetHasNavigationBar(this, false);
			
		}
		protected override void OnAppearing()
		{
			

			AttachmentsList.HeightRequest = viewModel.AttachHeight;
			// The attachments frame is shown only when the record has at least one attachment.
			FrameAttachments.IsVisible = viewModel.Relprev.attachments.Count > 0;

            FGridComentario(viewModel.Relprev.comments);
        }

        private void ComentarRelprev(object sender, EventArgs e)
		{

			// IsLoading is set before the work and cleared at the end on both the warning path and
			// the success path, so a second tap during a send does nothing.
			if (viewModel.IsLoading == true)
				return;

			viewModel.IsLoading = true;

			if (Comment == null || string.IsNullOrEmpty(Comment.Text))
			{
				DialogService.MostrarMensagem(AppLang.lblWarning, AppLang.SendCommentNull);
			}
			else
			{
				// The service's returned record replaces the current one, so the slots below are
				// redrawn from the server's comment list rather than from local text.
				viewModel.Relprev = ServiceWS.EnviarComemnts(Comment.Text, viewModel.Relprev.hash_id, LoginService.UserIsLoggedIn());

				FGridComentario(viewModel.Relprev.comments);

				DialogService.MostrarMensagem(AppLang.Alert, AppLang.SendCommentSuccessfully);
				Comment.Text = "";

			}

            viewModel.IsLoading = false;

        }

        /// <summary>
        /// Slot 0 holds the last list element, slot 1 the one before and slot 2 the one before
        /// that. For example, with 5 comments, indexes 4, 3 and 2 are shown and SeeAll is turned
        /// on. Slots are only switched on here.
        /// </summary>
        private void FGridComentario(List<Comments> comments )
        {
           

            if (comments.Count >= 1)
            {
				int i = comments.Count-1;

                try
                {
                    // The author falls back to the username when name is null or empty. Any
                    // exception, such as a null user, shows the anonymous label instead.
                    if (comments[i].user.name == null || comments[i].user.name == string.Empty)
                    {
                        lblAutor0.Text = comments[i].user.username;
                    }
                    else
                    {
                        lblAutor0.Text = comments[i].user.name;
                    }
                }
                catch
                {
                    lblAutor0.Text = AppLang.UsuarioAnonimo;
                }


				// The date and time use the current culture's short formats, joined by a space.
				lblDate0.Text = comments[i].created_at.ToShortDateString() + " " + comments[i].created_at.ToShortTimeString();
				lblComenario0.Text = comments[i].description;
				this.lblComenario0.IsVisible = true;
				this.lblAutor0.IsVisible = true;
				this.lblDate0.IsVisible = true;
				this.bv0.IsVisible = true;
			}

			if (comments.Count >= 2)
			{
				int i = comments.Count - 2;
                try
                {
                    if (comments[i].user.name == null || comments[i].user.name == string.Empty)
                    {
                        lblAutor1.Text = comments[i].user.username;
                    }
                    else
                    {
                        lblAutor1.Text = comments[i].user.name;
                    }
                }
                catch
                {
                    lblAutor1.Text = AppLang.UsuarioAnonimo;
                }
                lblDate1.Text = comments[i].created_at.ToShortDateString() + " " + comments[i].created_at.ToShortTimeString();
				lblComenario1.Text = comments[i].description;
				this.lblAutor1.IsVisible = true;
				this.lblComenario1.IsVisible = true;
				this.lblDate1.IsVisible = true;
				this.bv1.IsVisible = true;
			}

			if (comments.Count >= 3)
			{
				int i = comments.Count - 3;
                try
                {
                    if (comments[i].user.name == null || comments[i].user.name == string.Empty)
                    {
                        lblAutor2.Text = comments[i].user.username;
                    }
                    else
                    {
                        lblAutor2.Text = comments[i].user.name;
                    }
                }
                catch
                {
                    lblAutor2.Text = AppLang.UsuarioAnonimo;
                }
                lblDate2.Text = comments[i].created_at.ToShortDateString() + " " + comments[i].created_at.ToShortTimeString();
				lblComenario2.Text = comments[i].description;
				this.lblAutor2.IsVisible = true;
				this.lblComenario2.IsVisible = true;
				this.lblDate2.IsVisible = true;
				this.bv2.IsVisible = true;
			}

			// SeeAll appears only when more comments exist than the three slots can show.
			if (comments.Count > 3)
			{
				this.SeeAll.IsVisible = true;
			}
		}
	}
}
