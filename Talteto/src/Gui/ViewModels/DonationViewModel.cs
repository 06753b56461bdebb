/*
 * Backs a donation prompt whose two commands both first ask the mediator to shut the application
 * down. The donate command then opens a localized buy link chosen by the affiliate in the app
 * information.
 */
using AbCommons.Commands;
using AbCommons.ViewModels;
using Talteto.Gui.Patterns;
using System.Windows;
using System.Windows.Input;
using AbCommons.Helper;
using AbCommons.Models;

namespace Talteto.Gui.ViewModels
{
    public class DonationViewModel : BaseViewModel
    {
        private AppInformation appInformation;
        public ICommand NoDonationCommand { get; set; }
        public ICommand DonateCommand { get; set; }

        public DonationViewModel()
        {
            NoDonationCommand = new RelayCommand(NoDonation);
            DonateCommand = new RelayCommand(Donate);
        }

        /// <summary>
        /// Only this constructor sets appInformation; with the parameterless one it stays null, the
        /// Affiliate read in Donate throws into the empty catch, and no link opens.
        /// </summary>
        public DonationViewModel(AppInformation appInformation) : this()
        {
            this.appInformation = appInformation;
        }

        private void Donate(object obj)
        {
            Mediator.NotifyColleagues(MediatorToken.RequestApplicationShutdown);

            try
            {
                string buyLink = Application.Current.FindResource("LocalizedInformation.BuyLink") as string;

                // One affiliate code picks the landing-page link; every other value keeps the
                // default buy link.
                switch (appInformation.Affiliate)
                {
                    case "REC-W-LP":
                        buyLink = Application.Current.FindResource("LocalizedInformation.BuyLinkLandingPage") as string;
                        break;
                    default:
                        buyLink = Application.Current.FindResource("LocalizedInformation.BuyLink") as string;
                        break;
                }

                InternetHelper.OpenUrl(buyLink);
            }
            catch
            {
            }

        }

        private void NoDonation(object obj)
        {
            Mediator.NotifyColleagues(MediatorToken.RequestApplicationShutdown);
        }
    }
}
