// Stand-in for the UCI library's busy lamp field part: the server tells every subscribed client the line state of each
// user's number (the most telling state of that user's calls) whenever one of that user's calls changes.
using de.cyteren.integration.uci.java.v30.types;
using de.cyteren.integration.uci.java.v30.values;

namespace de.cyteren.integration.uci.java.v30.types
{
    public class LineState
    {
        private string number;
        private CallState state;

        public LineState(string number, CallState state) { this.number = number; this.state = state; }
        public string getNumber() { return number; }
        public CallState getState() { return state; }
    }
}

namespace de.cyteren.integration.uci.java.v30.messages.events
{
    public interface UciLineStateEvents
    {
        void receiveLineState(LineState lineState);
    }
}
