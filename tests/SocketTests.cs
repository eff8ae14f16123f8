using System;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using Xunit;

namespace Plugins.Tests
{
    public class SocketTests
    {
        /// <summary>
        /// Sends the message as an extension does, on a new connection every quarter second until
        /// the command answers (for at most fifteen seconds): the WebSocket library drops a message,
        /// and its connection, when the message comes in before the server has opened its session,
        /// and the part tries to listen again every ten seconds while the port is busy.
        /// </summary>
        private static string Send(string json, string command)
        {
            _ = Shared.Host;
            var answer = "none";
            for (var attempt = 0; attempt < 60 && answer == "none"; attempt++)
            {
                using var client = new ClientWebSocket();
                try
                {
                    client.ConnectAsync(new Uri("ws://127.0.0.1:9293/"), CancellationToken.None).Wait(10_000);
                    client.SendAsync(Encoding.UTF8.GetBytes(json), WebSocketMessageType.Text, true, CancellationToken.None).Wait(10_000);
                }
                catch (AggregateException)
                {
                }
                Thread.Sleep(250);
                answer = Shared.Host.Execute(command);
            }
            return answer;
        }

        [Fact]
        public void A_page_sent_over_the_socket_is_the_document_of_its_process()
        {
            Assert.Equal("example.org | https://example.org/a?b=1 | Address | A page",
                Send("{\"ProcessId\":4242,\"ProcessName\":\"brave\",\"Url\":\"https://example.org/a?b=1\",\"Title\":\"A page\",\"IsPrivate\":true}", "document brave 4242 120 1 A page"));
            Assert.Equal("IncognitoMode", Shared.Host.Execute("status brave 4242 120 1"));
        }

        [Fact]
        public void An_editor_without_a_process_id_is_found_through_the_name_map()
        {
            Assert.Equal("proj | /home/u/src/proj | Folder | proj",
                Send("{\"ProcessName\":\"Code\",\"DocumentType\":\"Folder\",\"Document\":\"/home/u/src/proj\"}", "document Cursor - - 2 proj"));
        }

        [Fact]
        public void A_window_that_is_not_private_has_the_other_status()
        {
            Assert.Equal("example.net | https://example.net/ | Address | x",
                Send("{\"ProcessId\":4343,\"ProcessName\":\"firefox\",\"Url\":\"https://example.net/\",\"IsPrivate\":false}", "document firefox 4343 1 4 x"));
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
