/*
 * One multiplier row: a named value with a slider range, a floor and an index into the owner's row
 * list, reporting edits through RatioChanged.
 */
using Prism.Mvvm;
using System;
using System.Linq;

namespace W999Lib.ViewModels.Mains
{
    class RatioItemVM : BindableBase
    {
        public event EventHandler<int> RatioChanged;

        public RatioItemVM(string name, int index, int min, int max, int value, int minLimit, bool isEnabled = true)
        {
            Name = name;
            Index = index;
            RatioMin = min;
            RatioMax = max;
            IsEnabled = isEnabled;
            // MinLimit must be set before Ratio, since the setter clamps against it.
            MinLimit = minLimit;
            Ratio = value;
        }

        public string Name { get; private set; }

        public int Index { get; private set; }

        public bool IsEnabled { get; private set; }

        public int RatioMin { get; private set; }

        public int RatioMax { get; private set; }

        public int MinLimit { get; private set; }

        public string RatioStr { get { return "x" + _ratio.ToString(); } }

        int _ratio;

        public int Ratio
        {
            get { return _ratio; }
            set {
                // Values below MinLimit are raised to it, e.g. 5 with limit 8 stores 8; the event
                // fires only on a real change of an enabled row, while change notifications always
                // fire so a clamped binding redisplays.
                var ratio = Math.Max(value, MinLimit);
                if (_ratio != ratio)
                {
                    _ratio = ratio;
                    if (IsEnabled)
                        RatioChanged?.Invoke(this, _ratio);
                }
                RaisePropertyChanged(nameof(Ratio));
                RaisePropertyChanged(nameof(RatioStr));
            }
        }

        /// <summary>
        /// Sets the value with no clamp and no RatioChanged, so adjustments made by the owner do
        /// not cascade.
        /// </summary>
        public void SetRatio(int ratio)
        {
            _ratio = ratio;
            RaisePropertyChanged(nameof(Ratio));
            RaisePropertyChanged(nameof(RatioStr));
        }
    }
}
