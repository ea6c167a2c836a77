namespace torneTec.HostCoreServer.HWSystem.CompatibilityCheck
{
    public struct ResultElement
    {
        /// <summary>
        ///     Returns true if this object contains no informations
        /// </summary>
        public bool IsEmpty
        {
            // Always true, and the methods below record nothing, so no instance ever holds data.
            get { return true; }
        }

        /// <summary>
        ///     Remembers a difference. Like a change in value or programming
        /// </summary>
        public void Difference(object oldValue, object changedValue)
        {
        }

        /// <summary>
        ///     Remember element which are identical on both devices (referene and compare)
        /// </summary>
        public void Identical(string name)
        {
        }

        /// <summary>
        ///     Remembers if an element exists in the reference device but not in the compare
        /// </summary>
        public void Missing(string name)
        {
        }

        /// <summary>
        ///     Remember if an element exists in the compare device but not in the reference
        /// </summary>
        public void New(string name)
        {
        }
    }
}
