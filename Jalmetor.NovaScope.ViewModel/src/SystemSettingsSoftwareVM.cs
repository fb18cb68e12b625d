/*
 * Hosts three settings tabs (company info, encryption, maintenance) as child view models and keeps
 * at most one of them active, matching SelectedTabPage. The tab commands pass their change through
 * Dispatch into the SelectedTabPage setter, which first deactivates every child and then activates
 * the matching one. Activating the page resets it to the company info tab and refreshes the
 * company info and encryption settings. Deactivating it selects None, which leaves every child
 * inactive. Close accepts those two children's settings before navigating to the main menu.
 */
using System.Windows.Input;

using Jalmetor.NovaScope.ViewModel.Pages.SystemSettingsSoftwareVModels;
// ReSharper disable UnusedMember.Local
// ReSharper disable ClassCanBeSealed.Global
// ReSharper disable UnusedAutoPropertyAccessor.Global
// ReSharper disable ArrangeAccessorOwnerBody
// ReSharper disable PropertyChangedEventHandlerNullCheckIsSuggested
// ReSharper disable ConvertToAutoPropertyWithPrivateSetter

namespace Jalmetor.NovaScope.ViewModel
{
	public sealed class SystemSettingsSoftwareVM : ViewModelBase
	{
		#region Commands

		public ICommand SelectTabCompanyLogo { get; private set; }
		public ICommand SelectTabEncryption { get; private set; }
		public ICommand SelectTabMaintenance { get; private set; }
		public ICommand Close { get; private set; }

		#endregion


		#region Variables

		private ESwSettingsTabPage selectedTabPage;
		#endregion


		#region Constructor

		public SystemSettingsSoftwareVM(IViewManager viewManager, CompanyInfoVM companyLogoVM, EncryptionVM encryptionVM, MaintenanceVM maintenanceVM)
			: base(PageNames.SystemSettingsSoftware, viewManager)
		{
			CompanyLogoViewModel = companyLogoVM;
			EncryptionViewModel = encryptionVM;
			MaintenanceViewModel = maintenanceVM;

			SelectTabCompanyLogo = new RelayCommandAlways(p => { Dispatch(() => { SelectedTabPage = ESwSettingsTabPage.CompanyInfo; }); });
			SelectTabEncryption = new RelayCommandAlways(p => { Dispatch(() => { SelectedTabPage = ESwSettingsTabPage.Encryption; }); });
			SelectTabMaintenance = new RelayCommandAlways(p => { Dispatch(() => { SelectedTabPage = ESwSettingsTabPage.Maintenance; }); });
			// The field is set directly instead of through the setter, so no child is activated
			// and no change is raised until the page itself becomes active.
			selectedTabPage = ESwSettingsTabPage.CompanyInfo;


			Close = new RelayCommandAlways(p => { DoClose(); });

		}

		#endregion
		#region Properties

		#region From base

		public override bool IsActive
		{
			get => base.IsActive;
			set
			{
				base.IsActive = value;

				if (base.IsActive)
				{
					SelectedTabPage = ESwSettingsTabPage.CompanyInfo;
					CompanyLogoViewModel.UpdateSettings();
					EncryptionViewModel.UpdateSettings();
				}
				else
				{
					SelectedTabPage = ESwSettingsTabPage.None;
				}
			}
		}

		#endregion



		public ESwSettingsTabPage SelectedTabPage
		{
			get => selectedTabPage;
			set
			{
				// The field is stored first because the activation lines below compare against the
				// field, not against value.
				selectedTabPage = value;

				//Set all tab viewmodels to non-active
				CompanyLogoViewModel.IsActive = false;
				EncryptionViewModel.IsActive = false;
				MaintenanceViewModel.IsActive = false;

				//Set the corrent viewmodel to active
				CompanyLogoViewModel.IsActive = selectedTabPage == ESwSettingsTabPage.CompanyInfo;
				EncryptionViewModel.IsActive = selectedTabPage == ESwSettingsTabPage.Encryption;
				MaintenanceViewModel.IsActive = selectedTabPage == ESwSettingsTabPage.Maintenance;

				// This is raised only after the children's IsActive flags are updated, so
				// listeners that react to it find the new tab already active.
				OnPropertyChanged("SelectedTabPage");
			}
		}

		public CompanyInfoVM CompanyLogoViewModel { get; }
		public EncryptionVM EncryptionViewModel { get; }
		public MaintenanceVM MaintenanceViewModel { get; }

		#endregion

		private void DoClose()
		{		
			CompanyLogoViewModel.Accept();
			EncryptionViewModel.Accept();
			ViewManager.NavigateTo(PageNames.MainMenu);
		}
	}
}
