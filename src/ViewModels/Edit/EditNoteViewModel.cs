/*
 * View model for editing a note. The State getter packs Note and IsValid into an
 * EditNoteViewModelState and encrypts it through the service. The setter caches the string and
 * restores it at once if the service is unlocked; otherwise OnLoadingComplete restores it later.
 * Restoring decrypts the state, copies its values, clears the cache so it is applied only once,
 * and then validates again.
 */
using System.Linq;
using System.Windows;
using PassMate.Services;
using PassMate.ViewModels.States;

namespace PassMate.ViewModels.Edit
{
	public class EditNoteViewModel : BaseViewModel
	{
		#region Constructor
		public EditNoteViewModel(IAccountService service)
			: base(service)
		{
			_note = string.Empty;

			_savedState = string.Empty;
		}
		#endregion

		#region Properties
		public string Note
		{
			get
			{
				return _note;
			}

			set
			{
				_note = value;
				NotifyPropertyChanged("Note");
			}
		}

		/// <summary>
		/// Raises no change notice itself; Validate is what raises IsValid.
		/// </summary>
		public bool IsValid
		{
			get;
			set;
		}

		public string State
		{
			get
			{
				EditNoteViewModelState state = new EditNoteViewModelState()
				{
					IsValid = this.IsValid,
					Note = this.Note
				};

				return Service.Encrypt<EditNoteViewModelState>(state);
			}

			set
			{
				_savedState = value;

				// While locked, the string waits in _savedState until OnLoadingComplete calls
				// RestoreSavedState.
				if (Service.IsLocked)
					return;

				RestoreSavedState();
			}
		}
		#endregion

		#region Methods
		public void Validate()
		{
			if (_note.Length > 0)
				IsValid = true;
			else
				IsValid = false;

			NotifyPropertyChanged("IsValid");
		}
		#endregion

		#region Lifetime events

		protected override void OnLoadingComplete()
		{
			base.OnLoadingComplete();

			RestoreSavedState();
		}

		private void RestoreSavedState()
		{
			// See if there is a saved state to process
			if (string.IsNullOrEmpty(_savedState))
				return;

			// A saved state exist, restore it before continuing
			EditNoteViewModelState state = Service.Decrypt<EditNoteViewModelState>(_savedState);

			if (state != null)
			{
				// Initialize local values from saved state
				this.IsValid = state.IsValid;
				this.Note = state.Note;
			}

			// Cleared even when decryption gives null, so an unreadable state is dropped instead
			// of retried.
			_savedState = string.Empty;

			// Validate everything now
			this.Validate();
		}
		#endregion

		#region Privates
		string _note;
		string _savedState; // Used to cache state when resurrecting from tombstone
		#endregion
	}
}
