/*
 * Base for a scan finding. It holds the key, value, description and owning analyzer name, plus the
 * Active selection and the IsFixed state that fix() and ignoreErrors() read. Each concrete outcome
 * supplies how it is fixed and how it joins, or is found on, the ignore list.
 */
namespace SyriRel.RegScanner.Analyzers.Outcomes
{
    public abstract class AnalyserOutcome
    {
        #region Fields
        private string description;
        private bool is_fixed;
        private string key;
        private string value;
        private string analyzer;
        #endregion

        #region Constructors
        protected AnalyserOutcome() { }
        #endregion

        #region Abstract methods
        public abstract bool FixItem();
        public abstract bool IsIgnored();
        public abstract void Ignore();
        #endregion

        #region Getters & Setters
        public string Description
        {
            get { return description; }
            set { description = value; }
        }
        /// <summary>
        /// New findings start selected, so fix() acts on them unless the caller clears Active.
        /// </summary>
        bool active = true;
        public bool Active
        {
            get { return active; }
            set { active = value; }
        }
        public bool IsFixed
        {
            get { return is_fixed; }
            set { is_fixed = value; }
        }
        public string Key
        {
            get { return key; }
            set { key = value; }
        }

        public string Value
        {
            get { return value; }
            set { this.value = value; }
        }

        public string Analyzer
        {
            get { return analyzer; }
            set { analyzer = value; }
        }
        #endregion
    }
}
