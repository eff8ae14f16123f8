using System;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using Xunit;

namespace Plugins.Tests
{
    public class SocketTests
    {
        /// <summary>Sends one message as an extension does; the connection stays open until disposed.</summary>
        private static ClientWebSocket Send(string json)
        {
            _ = Shared.Host;
            var client = new ClientWebSocket();
            client.ConnectAsync(new Uri("ws://127.0.0.1:9293/"), CancellationToken.None).Wait(5000);
            client.SendAsync(Encoding.UTF8.GetBytes(json), WebSocketMessageType.Text, true, CancellationToken.None).Wait(5000);
            return client;
        }

        [Fact]
        public void A_page_sent_over_the_socket_is_the_document_of_its_process()
        {
            using var client = Send("{\"ProcessId\":4242,\"ProcessName\":\"brave\",\"Url\":\"https://example.org/a?b=1\",\"Title\":\"A page\",\"IsPrivate\":true}");

            Assert.Equal("example.org | https://example.org/a?b=1 | Address | A page", Shared.Await("document brave 4242 120 1 A page"));
            Assert.Equal("IncognitoMode", Shared.Host.Execute("status brave 4242 120 1"));
        }

        [Fact]
        public void An_editor_without_a_process_id_is_found_through_the_name_map()
        {
            using var client = Send("{\"ProcessName\":\"Code\",\"DocumentType\":\"Folder\",\"Document\":\"/home/u/src/proj\"}");

            Assert.Equal("proj | /home/u/src/proj | Folder | proj", Shared.Await("document Cursor - - 2 proj"));
        }

        [Fact]
        public void A_window_that_is_not_private_has_the_other_status()
        {
            using var client = Send("{\"ProcessId\":4343,\"ProcessName\":\"firefox\",\"Url\":\"https://example.net/\",\"IsPrivate\":false}");

            Assert.Equal("example.net | https://example.net/ | Address | x", Shared.Await("document firefox 4343 1 4 x"));
            Assert.Equal("Other", Shared.Host.Execute("status firefox 4343 1 4"));
        }

        [Fact]
        public void A_process_that_sent_nothing_has_no_document_and_no_status()
        {
            Assert.Equal("none", Shared.Host.Execute("document notepad 1 1 3 x"));
            Assert.Equal("none", Shared.Host.Execute("status notepad 1 1 3"));
        }
    }
}
