// Stand-in mail server for trying Send by hand: listens on port 2525 and prints each mail it receives.
#:package netDumbster@3.1.1
using System;
using System.Threading;
using netDumbster.smtp;

SimpleSmtpServer server = SimpleSmtpServer.Start(2525);
server.MessageReceived += (sender, e) => Console.WriteLine(e.Message.Data);
Thread.Sleep(Timeout.Infinite);
