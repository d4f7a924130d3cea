/*
 * Checks a client against a TestServer registered through the static CsiServerConnector. Tests run
 * one at a time because each test instance registers in its constructor and unregisters in
 * Dispose. xUnit makes a new instance per test, so each test starts with an empty TestServer.
 * Assertions read the "name" item, which TestServer presets to the settings name.
 */
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Ixvera.IFace.Csi.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Net.Sockets;
    using Ixvera.Proglibs.Ipc2;
    using Xunit;

    /// <summary>
    /// A server application registers its ICsiServer and a client connects to it over loopback.
    /// </summary>
    public class CsiServerConnectorTests : IDisposable
    {
        private readonly TestServer mServer = new TestServer();

        public CsiServerConnectorTests()
        {
            CsiServerConnector.RegisterServer(mServer);
        }

        public void Dispose()
        {
            CsiServerConnector.UnregisterServer();
        }

        private static List<SettingItem> Get(ISettings settings, params string[] keys)
        {
            return settings.GetSetting(new List<string>(keys));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ClientsConnectToRegisteredServer(bool allowRemote)
        {
            // Replaces the constructor's loopback registration so that the flag under test
            // applies; Dispose then unregisters this one.
            CsiServerConnector.UnregisterServer();
            CsiServerConnector.RegisterServer(mServer, allowRemote);
            // Each of the three ways of connecting must reach the same server and its "app"
            // settings.
            foreach (ICsiServer server in new[] { CsiServerConnector.Connect(), CsiServerConnector.Connect("localhost"), CsiServerConnector.ConnectUsingBrokers(new InterfaceBrokers()) })
            {
                Assert.Equal("app", Get(server.GetSettingsServer("app"), "name")[0].Value);
                CsiServerConnector.Disconnect(server);
            }
        }

        [Fact]
        public void GetSettingsServerReachesTheObjectOfThatName()
        {
            ICsiServer server = CsiServerConnector.Connect();
            Assert.Equal("b", Get(server.GetSettingsServer("b"), "name")[0].Value);
            // Asking for "b" creates exactly one server object, under that name.
            Assert.Equal(new[] { "b" }, mServer.Settings.Keys);
        }

        [Fact]
        public void SetSettingChangesWhatGetSettingReturns()
        {
            ISettings settings = CsiServerConnector.Connect().GetSettingsServer("app");
            settings.SetSetting(new List<SettingItem> { new SettingItem { Key = "color", Value = "red" }, new SettingItem { Key = "empty", Value = null } });
            // Expects the items in request order, the null value kept through the round trip, and
            // TestServer's preset "name"; the lists match only if SettingItem compares by value.
            Assert.Equal(
                new List<SettingItem> { new SettingItem { Key = "color", Value = "red" }, new SettingItem { Key = "empty", Value = null }, new SettingItem { Key = "name", Value = "app" } },
                Get(settings, "color", "empty", "name"));
            Assert.Equal("red", mServer.Settings["app"].Items["color"]);
        }

        [Fact]
        public void GetPossibleValuesKeepsNestedAndEmptyLists()
        {
            ISettings settings = CsiServerConnector.Connect().GetSettingsServer("app");
            // Changed on the server after the proxy was obtained, so the call must read the
            // current value; covers an empty nested list, an empty key and an empty value.
            mServer.Settings["app"].Possible = new PossibleValues
            {
                SubKeys = new List<string> { "size", "size.unit", "" },
                Values = new List<List<string>> { new List<string> { "1", "2" }, new List<string>(), new List<string> { "" } },
            };
            Assert.Equal(mServer.Settings["app"].Possible, settings.GetPossibleValues("size"));
            mServer.Settings["app"].Possible = new PossibleValues();
            Assert.Equal(new PossibleValues(), settings.GetPossibleValues("size"));
        }

        [Fact]
        public void ReleasingAProxyDropsItsStub()
        {
            ICsiServer server = CsiServerConnector.Connect();
            ISettings first = server.GetSettingsServer("app");
            // A second request for the same name on the same connection gives back the same proxy
            // object.
            Assert.Same(first, server.GetSettingsServer("app"));
            int stubId = ((IProxy)first).StubId;
            ((IProxy)first).ReleaseReferences();
            ISettings second = server.GetSettingsServer("app");
            // Releasing the only proxy drops its stub, so the next request gets a stub with a new
            // id that still reaches "app".
            Assert.NotEqual(stubId, ((IProxy)second).StubId);
            Assert.Equal("app", Get(second, "name")[0].Value);
        }

        [Fact]
        public void CallsFailAfterDisconnect()
        {
            ICsiServer server = CsiServerConnector.Connect();
            ISettings settings = server.GetSettingsServer("app");
            CsiServerConnector.Disconnect(server);
            // A proxy kept past Disconnect must fail its next call with an exception rather than
            // return a result.
            var e = Assert.Throws<InvalidOperationException>(() => Get(settings, "name"));
            Assert.Contains("connection was lost", e.Message);
        }

        [Fact]
        public void AFailingCallClosesOnlyItsConnection()
        {
            ISettings settings = CsiServerConnector.Connect().GetSettingsServer("app");
            // TestSettings throws for "fail"; the client sees InvalidOperationException, and a
            // fresh connection afterwards still works, so only the failing connection closes.
            Assert.Throws<InvalidOperationException>(() => settings.GetPossibleValues("fail"));
            Assert.Equal("app", Get(CsiServerConnector.Connect().GetSettingsServer("app"), "name")[0].Value);
        }

        [Fact]
        public void ConnectFailsAfterUnregister()
        {
            CsiServerConnector.UnregisterServer();
            Assert.ThrowsAny<SocketException>(() => CsiServerConnector.Connect());
            // Registers again so that Dispose has a server to unregister, as in every other test.
            CsiServerConnector.RegisterServer(mServer);
        }

        private class CountingBroker : InterfaceBroker
        {
            internal int Proxies;

            /// <summary>
            /// Counts each settings proxy this broker is asked for, then makes it the way the base
            /// broker does.
            /// </summary>
            public override IProxy MakeSettingsProxy(int id, ConnectionHandler ch, IInterfaceBrokers brokers)
            {
                Proxies++;
                return base.MakeSettingsProxy(id, ch, brokers);
            }
        }

        private class CountingBrokers : IInterfaceBrokers
        {
            public InterfaceBroker Csi { get; } = new CountingBroker();
        }

        [Fact]
        public void CallersBrokerMakesTheProxies()
        {
            var brokers = new CountingBrokers();
            CsiServerConnector.ConnectUsingBrokers(brokers).GetSettingsServer("app");
            // One GetSettingsServer call makes exactly one settings proxy, and it is made through
            // the caller's broker rather than a default one.
            Assert.Equal(1, ((CountingBroker)brokers.Csi).Proxies);
        }
    }
}
