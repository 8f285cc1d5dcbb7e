/*
 * Wraps one channel's info record so a WPF view can show it and let it be selected and colored.
 * The descriptive fields are read-only and pass straight through to the record. Setting the
 * selection flag or the line brush raises a property-change notification.
 */
using System;
using System.ComponentModel;
using System.Windows.Media;

namespace DataAnalysis.Services
{
    /// <summary>
    /// 通道选择项ViewModel
    /// </summary>
    public class ChannelViewModel : INotifyPropertyChanged
    {
        private bool _isSelected;
        private System.Windows.Media.Brush _lineBrush;

        public TdmsChannelInfo Info { get; }

        /// <summary>
        /// These getters read Info on every access and raise no notification, so the view does not
        /// see later changes inside the record.
        /// </summary>
        public string ChannelName => Info.ChannelName;
        public string GroupName => Info.GroupName;
        public long DataCount => Info.DataCount;
        public string DisplayName => Info.DisplayName;
        public string Unit => Info.Unit;
        public double SampleRate => Info.SampleRate;

        /// <summary>
        /// 是否被选中
        /// </summary>
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                // Returns early on an unchanged value, so setting true twice raises one event.
                if (_isSelected == value) return;
                _isSelected = value;
                OnPropertyChanged(nameof(IsSelected));
            }
        }

        /// <summary>
        /// 曲线颜色
        /// </summary>
        public System.Windows.Media.Brush LineBrush
        {
            get => _lineBrush;
            set
            {
                // Unlike IsSelected, this raises the event even when the same brush is assigned
                // again.
                _lineBrush = value;
                OnPropertyChanged(nameof(LineBrush));
            }
        }

        public ChannelViewModel(TdmsChannelInfo info)
        {
            // A null record throws here, so the pass-through getters never dereference null.
            Info = info ?? throw new ArgumentNullException(nameof(info));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            // With no subscribers, the null-conditional call does nothing.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
