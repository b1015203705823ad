using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq.Expressions;

namespace SpindleBA {
	
	/// <summary>
	/// 	This generic class provides basic INotifyPropertyChanged wiring for 
	/// 	derived objects
	/// </summary>
	public abstract class PropertyNotifyBase : INotifyPropertyChanged {
		#region INotifyPropertyChanged Members

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// 	Looks up the public property with the specified name on this object.
		/// 	Calls to this method are omitted in a Release build.
		/// </summary>
		[Conditional("DEBUG")]
		[DebuggerStepThrough]
		public void VerifyPropertyName(string propertyName) {
			// The indexer returns null for an unknown name rather than throwing, so this lookup
			// never fails on its own.
			var property = TypeDescriptor.GetProperties(this)[propertyName];
		}

		/// <summary>
		/// 	Raises the PropertyChanged event ifneeded.
		/// </summary>
		/// <param name="propertyName">name of the property that changed.</param>
		protected virtual void OnPropertyChanged(string propertyName) {
			// modification to prevent call trace popup
			try {
				// Conditional("DEBUG") removes this call entirely from Release builds.
				VerifyPropertyName(propertyName);
			}
			catch (Exception e) {
			}

			// Get a handle for the event as it could be changed on another thread
			PropertyChangedEventHandler handler = PropertyChanged;
			// If something is listening for this event, raise it
			if (handler != null) {
				// The name is passed through unchecked; null or empty is allowed and reaches
				// listeners as given.
				PropertyChangedEventArgs e = new PropertyChangedEventArgs(propertyName);
				handler(this, e);
			}
		}
		#endregion
	}
}
