using GalaSoft.MvvmLight;

namespace DalviTra
{
    public class BaseVM : ViewModelBase
    {
    }

    /// <summary>
    /// A field's text and the alert shown under it. New text clears the alert.
    /// </summary>
    public class TextHintModel : BaseVM
    {
        string text = "";
        public string Text
        {
            get => text;
            set
            {
                text = value;
                RaisePropertyChanged("Text");
                Alert = "";
            }
        }
        string alert = "";
        public string Alert
        {
            get => alert;
            set
            {
                alert = value;
                RaisePropertyChanged("Alert");
            }
        }

        public override void Cleanup()
        {
            Alert = "";
        }

        /// <summary>
        /// Shows the text, and clears it after ms unless another alert has replaced it.
        /// </summary>
        public void AlertDelay(string text, int ms)
        {
            Alert = text;
            TimerHelper.Deley(ms, () =>
            {
                if (Alert == text)
                    Alert = "";
            });
        }
    }

    /// <summary>
    /// A chosen value and its alert; a new choice clears the alert.
    /// </summary>
    public class EntityHintModel<T> : TextHintModel
    {
        T entity;
        public T Entity
        {
            get => entity;
            set
            {
                entity = value;
                RaisePropertyChanged("Entity");
                Alert = "";
            }
        }
    }

    public class ComboBoxWithHeaderItem
    {
        /// <summary>
        /// Nothing chosen: Index -1.
        /// </summary>
        public ComboBoxWithHeaderItem() : this(-1, "", null) { }

        public ComboBoxWithHeaderItem(int index, string name, object value)
        {
            Index = index;
            Name = name;
            Value = value;
        }

        public int Index { get; }
        public string Name { get; }
        public object Value { get; }
    }

    /// <summary>
    /// The get-code button: after a code is sent it stays disabled for 60 s and counts down.
    /// </summary>
    public class ButtonForPhoneCodeModel : BaseVM
    {
        string text = "获取验证码";
        public string Text
        {
            get => text;
            set
            {
                text = value;
                RaisePropertyChanged("Text");
            }
        }
        bool isEnabled = true;
        public bool IsEnabled
        {
            get => isEnabled;
            set
            {
                isEnabled = value;
                RaisePropertyChanged("IsEnabled");
            }
        }

        public void WaitingForTheNextRound()
        {
            IsEnabled = false;
            CountDown(60);
        }

        void CountDown(int seconds)
        {
            if (seconds == 0)
            {
                Text = "获取验证码";
                IsEnabled = true;
                return;
            }
            Text = $"{seconds}秒后重新获取";
            TimerHelper.Deley(1000, () => CountDown(seconds - 1));
        }
    }
}
