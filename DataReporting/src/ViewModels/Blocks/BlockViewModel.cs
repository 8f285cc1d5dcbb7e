using System;
using System.Windows.Input;
using DataAcquisition.ViewModels;
using DataReporting.Models;

namespace DataReporting.ViewModels.Blocks
{
    /// <summary>
    /// Базовый ViewModel для всех блоков отчёта.
    /// </summary>
    public abstract class BlockViewModel : BaseViewModel
    {
        private bool _isSelected;
        private bool _isHighlighted;

        /// <summary>
        /// Ссылка на модель блока.
        /// </summary>
        public ReportBlock Model { get; protected set; }

        /// <summary>
        /// Признак выделения блока.
        /// </summary>
        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }

        /// <summary>
        /// Признак подсветки блока.
        /// </summary>
        public bool IsHighlighted
        {
            get => _isHighlighted;
            set => SetProperty(ref _isHighlighted, value);
        }

        /// <summary>
        /// Block type shown on the block's card in the editor panel.
        /// </summary>
        public string BlockTypeDisplay => Model.BlockType.ToString();

        /// <summary>
        /// Title shown on the block's card; blocks without a title show their type.
        /// </summary>
        public virtual string DisplayTitle => BlockTypeDisplay;

        /// <summary>
        /// События для обработки действий пользователя.
        /// </summary>
        public event EventHandler? DeleteRequested;
        public event EventHandler? MoveUpRequested;
        public event EventHandler? MoveDownRequested;
        public event EventHandler? DuplicateRequested;
        /// <summary>
        /// Raised only through RaiseContentModified, so subclasses must call it after changing
        /// content. Changing IsSelected or IsHighlighted does not raise it.
        /// </summary>
        public event EventHandler? ContentModified;

        /// <summary>
        /// Private setters keep these commands as the constructor creates them.
        /// </summary>
        public ICommand DeleteCommand { get; private set; }
        public ICommand MoveUpCommand { get; private set; }
        public ICommand MoveDownCommand { get; private set; }
        public ICommand DuplicateCommand { get; private set; }

        protected BlockViewModel()
        {
            // Each command only raises its event with this block as sender. The block never
            // deletes, moves or copies itself, and with no subscriber the command does nothing.
            DeleteCommand = new RelayCommand(() => DeleteRequested?.Invoke(this, EventArgs.Empty));
            MoveUpCommand = new RelayCommand(() => MoveUpRequested?.Invoke(this, EventArgs.Empty));
            MoveDownCommand = new RelayCommand(() => MoveDownRequested?.Invoke(this, EventArgs.Empty));
            DuplicateCommand = new RelayCommand(() => DuplicateRequested?.Invoke(this, EventArgs.Empty));
        }

        /// <summary>
        /// Вызывается при модификации содержимого блока.
        /// </summary>
        protected void RaiseContentModified() => ContentModified?.Invoke(this, EventArgs.Empty);

        /// <summary>
        /// DisplayTitle follows the property each block shows as its title.
        /// </summary>
        protected override void OnPropertyChanged(string? propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName is "Title" or "PlainText" or "Caption")
                base.OnPropertyChanged(nameof(DisplayTitle));
        }
    }
}
