/*
 * A data-contract item that SetFileAssociations reads: a file type, and whether it should be
 * associated. Each setter returns early when the value is unchanged, so PropertyChanged fires only
 * on a real change. The copy constructor assigns both values through these setters.
 */
using System.ComponentModel;
using System.Runtime.Serialization;
using EngineLib;

namespace UacHelper.SharedClasses
{
	[DataContract]
	public class ImageExtensionBase : INotifyPropertyChanged
	{
		private SupportedFileType _fileType;
		private bool _checked;

		public ImageExtensionBase()
		{
		}

		/// <summary>
		/// copy constructor
		/// </summary>
		/// <param name="cloneInstance"></param>
		public ImageExtensionBase(ImageExtensionBase cloneInstance)
		{
			Checked = cloneInstance.Checked;
			FileType = cloneInstance.FileType;
		}

		[DataMember]
		public bool Checked
		{
			get { return _checked; }
			set
			{
				if (_checked == value) return;
				_checked = value;
				OnPropertyChanged("Checked");
			}
		}

		[DataMember]
		public SupportedFileType FileType
		{
			get { return _fileType; }
			set
			{
				if (_fileType == value) return;
				_fileType = value;
				OnPropertyChanged("FileType");
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		protected virtual void OnPropertyChanged(string propertyName)
		{
			// The handler is copied to a local first, so an unsubscribe between the null check and
			// the call cannot cause a null invocation.
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
