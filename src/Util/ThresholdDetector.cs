/*
 * Reports when successive comparable values cross a threshold. It returns Exceeded when the
 * previous value was normal and the current is not, Normal on the reverse, and NoChange otherwise.
 * Normal means at or above the threshold for GreaterThanThreshold and at or below it for
 * LessThanThreshold, so equality counts as normal. Each previous value is judged against the
 * threshold in force when it arrived, so changing Threshold does not re-judge it.
 */
using System;

namespace Util
{
    public class ThresholdDetector
    {
        public enum Transition { Exceeded, Normal, NoChange }
        public enum NormalCondition { GreaterThanThreshold, LessThanThreshold }

        private NormalCondition mNormalCondition;
        private IComparable mCurrentThreshold;

        private IComparable mPreviousThreshold;
        private IComparable mPreviousValue;

        public ThresholdDetector(NormalCondition normalCondition)
        {
            this.mNormalCondition = normalCondition;
        
            // The boxed int 0 also seeds the previous value and previous threshold, which the
            // two-argument constructor does not overwrite. The first call therefore judges int 0
            // against int 0, which counts as normal.
            this.Threshold = 0;
        }

        public ThresholdDetector(NormalCondition normalCondition, IComparable threshold)
            : this(normalCondition)
        {
            this.Threshold = threshold;
        }

        public IComparable Threshold
        {
            get { return this.mCurrentThreshold; }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("Threshold cannot be null");
                }

                this.mCurrentThreshold = value;

                if (this.mPreviousThreshold == null)
                {
                    this.mPreviousThreshold = this.mCurrentThreshold;
                }

                if (this.mPreviousValue == null)
                {
                    this.mPreviousValue = this.mCurrentThreshold;
                }
            }
        }

        public Transition DetectTransition(IComparable currentValue)
        {
            Transition rtn = Transition.NoChange;

            bool currentValueMeetsNormalCondition = false;
            bool previousValueMeetsNormalCondition = false;

            if (this.mNormalCondition == NormalCondition.GreaterThanThreshold)
            {
                // For built-in types the values must share the threshold's type; for example,
                // Int32.CompareTo given a boxed double throws ArgumentException.
                currentValueMeetsNormalCondition = (currentValue.CompareTo(this.mCurrentThreshold) >= 0);
                previousValueMeetsNormalCondition = (this.mPreviousValue.CompareTo(this.mPreviousThreshold) >= 0);
            }
            else
            {
                currentValueMeetsNormalCondition = (currentValue.CompareTo(this.mCurrentThreshold) <= 0);
                previousValueMeetsNormalCondition = (this.mPreviousValue.CompareTo(this.mPreviousThreshold) <= 0);
            }

            // With GreaterThanThreshold and threshold 10, the ints 12, 8, 9, 11 give NoChange,
            // Exceeded, NoChange, Normal.
            if (previousValueMeetsNormalCondition && !currentValueMeetsNormalCondition)
            {
                rtn = Transition.Exceeded;
            }
            else if (!previousValueMeetsNormalCondition)
            {
                if (currentValueMeetsNormalCondition)
                {
                    rtn = Transition.Normal;
                }
            }

            this.mPreviousValue = currentValue;
            this.mPreviousThreshold = this.mCurrentThreshold;

            return rtn;
        }
    }
}
