/*
 * Backs the donation prompt with two commands, each of which asks the application to shut down
 * through the mediator. Donating also picks a localized purchase link by the app's promo tag and
 * opens it, ignoring any failure.
 */
using AbCommons.Commands;
using AbCommons.Helper;
using AbCommons.Models;
using AbDefault;
using AbLog.Commons.Interfaces;
using Talteto.Patterns;
using Talteto.Patterns.Interfaces;
using System;
using System.Windows.Input;
using Talteto.ViewModels.Base;

namespace Talteto.ViewModels
{
	public class DonationViewModel : TaltetoViewModel
	{
		private readonly AppInformation _appInformation;
		private readonly IMediator _mediator;
		public ICommand NoDonationCommand { get; }
		public ICommand DonateCommand { get; }

		public DonationViewModel(AppInformation appInformation, IAbLog log, IMediator mediator) : base(log, mediator)
		{
			_appInformation = appInformation;
			_mediator = mediator;
			NoDonationCommand = new RelayCommand(NoDonation);
			DonateCommand = new RelayCommand(Donate);
		}

		private void Donate(object obj)
		{
			// Shutdown is requested before the link is resolved, so it is sent even if everything
			// after it throws.
			_mediator.NotifyColleagues(MediatorToken.RequestApplicationShutdown, null);

			try
			{
				Log?.Info("[CMD] Donate; PromoTag: " + _appInformation.PromoTag);
				var link = AbstractApplication.Language.GetTranslation("LocalizedInformation.BuyLink");

				// Matching is case-insensitive through ToLowerInvariant, so "REC-W-LP" selects the
				// landing page link; an unknown tag falls to the default BuyLink, and a null tag
				// throws here and is swallowed by the catch, so no page opens.
				switch (_appInformation.PromoTag.ToLowerInvariant())
				{
					case "rec-w-lp":
						link = AbstractApplication.Language.GetTranslation("LocalizedInformation.BuyLinkLandingPage");
						break;
					case "rec-w-chipinstaller":
						link = AbstractApplication.Language.GetTranslation("LocalizedInformation.BuyLinkCHIP");
						break;
					case "rec-w-201901-paid-fb":
						link = AbstractApplication.Language.GetTranslation("LocalizedInformation.BuyLinkFacebook");
						break;
					case "rec-w-201901-paid-gads":
						link = AbstractApplication.Language.GetTranslation("LocalizedInformation.BuyLinkGoogleAds");
						break;
					default:
						link = AbstractApplication.Language.GetTranslation("LocalizedInformation.BuyLink");
						break;
				}

				Log?.Info("Opening URL: " + link);
				InternetHelper.OpenUrl(link);
			}
			catch
			{
				// ignored
			}
		}

		private void NoDonation(object obj)
		{
			Log?.Info("[CMD] No Donation.");
			_mediator.NotifyColleagues(MediatorToken.RequestApplicationShutdown, null);
		}

		public override void RegisterCustomListeners()
		{
		}

		public override void Shutdown()
		{
		}
	}
}
