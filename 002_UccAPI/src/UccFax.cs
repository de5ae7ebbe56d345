namespace UccAPI
{
    /// <summary>
    /// A fax being sent: state and page progress as the server last reported it.
    /// </summary>
    public class UccFax
    {
        internal UccFax(de.cyteren.integration.uci.java.v30.types.Fax fax)
        {
            Update(fax);
        }

        /// <summary>Takes over the server's latest report. The state values share the order of UccFaxState.</summary>
        internal void Update(de.cyteren.integration.uci.java.v30.types.Fax fax)
        {
            FaxId = fax.getId();
            CalledNumber = fax.getCalledNumber() ?? string.Empty;
            var state = fax.getState();
            State = state == null ? UccFaxState.FaxWating : (UccFaxState)state.ordinal();
            SentPages = fax.getSentPages();
            TotalPages = fax.getTotalPages();
        }

        public override string ToString()
        {
            return $"Fax {FaxId} to {CalledNumber}: {State}, {SentPages}/{TotalPages}";
        }

        public string FaxId { get; private set; }
        public string CalledNumber { get; private set; }
        public UccFaxState State { get; private set; }
        public int SentPages { get; private set; }
        public int TotalPages { get; private set; }
    }
}
