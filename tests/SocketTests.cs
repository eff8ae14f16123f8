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
        /// Sends the message as an extension does, again every quarter second until the command
        /// answers (for at most five seconds): the WebSocket library loses a message that comes in
        /// before the server has opened its session.
        /// </summary>
        private static string Send(string json, string command)
        {
            _ = Shared.Host;
            using var client = new ClientWebSocket();
            Assert.True(client.ConnectAsync(new Uri("ws://127.0.0.1:9293/"), CancellationToken.None).Wait(30_000));
            var answer = "none";
            for (var i = 0; i < 20 && answer == "none"; i++)
            {
                Assert.True(client.SendAsync(Encoding.UTF8.GetBytes(json), WebSocketMessageType.Text, true, CancellationToken.None).Wait(30_000));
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
