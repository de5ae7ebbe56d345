using System.Runtime.CompilerServices;

// The tests drive the chat client through the internal members that the client's chat windows use.
[assembly: InternalsVisibleTo("UccAPI.Tests")]
