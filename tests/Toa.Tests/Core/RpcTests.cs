/*
 * Checks module RPCs against a loopback driver. A module's call is recorded as a sent request.
 * Replies, notifications and exceptions fed back through the driver reach attribute-marked
 * handlers, private ones included, with payloads converted to the handlers' parameter types. A
 * versioning subclass drives the version request path by hand to check that a failed request
 * during a hot reload frees RPCs, so the caller's callback can ask again at once. The last test
 * checks the driver's update queue.
 */
using System;
using System.Collections.Generic;
using allalor.common.typeregistry;
using com.garrarel.snowstorm.communication.messaging.exceptions;
using com.garrarel.snowstorm.communication;
using com.garrarel.snowstorm.core;
using com.garrarel.snowstorm.core.module;
using com.garrarel.snowstorm.core.module.versioning;
using com.garrarel.snowstorm.rpc.attributes;
using com.garrarel.snowstorm.rpc.messaging;
using com.garrarel.snowstorm.rpc.messaging.rpc;
using com.garrarel.snowstorm.rpc.request;
using com.garrarel.snowstorm.template.loaders;
using Toa.Tests.Server;
using Xunit;

namespace Toa.Tests.Core
{
    /// <summary>
    /// An enum field in the reply, so the test covers enum conversion as well as ints and lists.
    /// </summary>
    public enum Rarity { Common, Rare }

    public class Reward
    {
        public int gold;
        public Rarity rarity;
        public List<int> cards;
    }

    /// <summary>
    /// A narrower exception type, so the test can tell the specific Rename handler from the broader
    /// one.
    /// </summary>
    public class NameTakenException : UserException
    {
    }

    /// <summary>
    /// Each handler stores what it got in a public field, which the tests read back after a reply.
    /// </summary>
    public class ShopModule : BaseModule
    {
        public Reward LastReward;
        public string Opponent;
        public int OpponentLevel;
        public AppException Specific;
        public AppException General;

        public void Buy(int amount)
        {
            RPC(RequestInfo.OnlineOnly("Buy", amount));
        }

        public void Rename(string name)
        {
            RPC(RequestInfo.OnlineOnly("Rename", name));
        }

        /// <summary>
        /// The handler is private on purpose; the first test expects replies to reach it anyway.
        /// </summary>
        [Response("Buy")]
        private void OnBuy(Reward reward)
        {
            LastReward = reward;
        }

        [Notification("OpponentFound")]
        private void OnOpponentFound(string name, int level)
        {
            Opponent = name;
            OpponentLevel = level;
        }

        [ExceptionHandler("Rename")]
        private void OnNameTaken(NameTakenException exception)
        {
            Specific = exception;
        }

        /// <summary>
        /// A second handler for the same procedure; the second test expects only one of the two to
        /// run for a given exception.
        /// </summary>
        [ExceptionHandler("Rename")]
        protected void OnRenameFailed(AppException exception)
        {
            General = exception;
        }
    }

    /// <summary>A versioning module of its own, fed the server's answers directly.</summary>
    public class FreshVersioningModule : VersioningModule
    {
        /// <summary>
        /// These wrappers let the test call the protected notification and exception handlers in
        /// the order it chooses.
        /// </summary>
        public void HotReloadIncoming() { OnHotReloadIncomingNotification(); }
        public void NewVersionPushed(int version) { OnNewVersionPushedNotification(version); }
        public void GetVersionFails() { OnGetTemplateException(new ServerException { message = "down" }); }
    }

    /// <summary>
    /// xUnit never runs tests of one collection in parallel; these tests share static module and
    /// lock state.
    /// </summary>
    [Collection("MainDriver")]
    public class RpcTests
    {
        /// <summary>
        /// xUnit builds a new class instance per test, so each test starts with an empty Sent list.
        /// </summary>
        private readonly LoopbackDriver driver = new LoopbackDriver();
        private readonly ShopModule module;

        public RpcTests()
        {
            CommunicationAssembly.Initialize();
            CoreAssembly.Initialize();
            // Registers this assembly's types (ShopModule, Reward, NameTakenException) before the
            // module is fetched from the manager.
            TypeRegistry.RegisterAssembly(typeof(RpcTests).Assembly);
            module = ModuleManager.Instance.GetModule<ShopModule>();
        }

        [Fact]
        public void PrivateHandlersGetRepliesAndNotificationsConvertedToTheirParameterTypes()
        {
            module.Buy(3);

            var request = Assert.IsType<RemoteProcedureRequest>(driver.Sent[0].Request);
            Assert.Equal("Buy", request.procedureName);
            // The call's single argument should arrive as the one-element list [3].
            Assert.Equal(new List<object> { 3 }, request.parameters);

            driver.Reply(new RemoteProcedureResponse { result = new Reward { gold = 40, rarity = Rarity.Rare, cards = new List<int> { 7, 9 } } });
            Assert.Equal(40, module.LastReward.gold);
            Assert.Equal(Rarity.Rare, module.LastReward.rarity);
            Assert.Equal(new List<int> { 7, 9 }, module.LastReward.cards);

            // The parameters bind by position: "Ada" to name and 4 to level.
            driver.Reply(new RemoteProcedureNotification { procedureName = "OpponentFound", parameters = new List<object> { "Ada", 4 } });
            Assert.Equal("Ada", module.Opponent);
            Assert.Equal(4, module.OpponentLevel);
        }

        [Fact]
        public void ExceptionHandlerIsChosenByTheExceptionsType()
        {
            module.Rename("Ada");
            driver.Reply(new NameTakenException { name = "NameTaken", message = "taken" });
            Assert.Equal("taken", Assert.IsType<NameTakenException>(module.Specific).message);
            // Still null: the broader handler did not also run for the narrower exception.
            Assert.Null(module.General);

            module.Rename("Bob");
            // A ServerException is not a NameTakenException, so it should fall through to the
            // AppException handler.
            driver.Reply(new ServerException { message = "down" });
            Assert.Equal("down", module.General.message);
        }

        [Fact]
        public void AGetVersionThatFailsDuringAReloadFreesTheRpcsAndItsCallerMayAskAgainAtOnce()
        {
            // Built directly, not taken from the module manager.
            var versioning = new FreshVersioningModule();
            versioning.SetLoaders(new TemplateLoader(5, false), new ServerProtocolTests.HttpJsonLoader());
            var results = new List<bool>();

            // Order matters: the reload is announced, the version is requested, and version 7 is
            // pushed before the request fails.
            versioning.HotReloadIncoming();
            versioning.RequestVersionAndLoadCensusAndTemplates(ok =>
            {
                results.Add(ok);
                // Re-asks only on the first result, so at most two requests are made.
                if (results.Count == 1) versioning.RequestVersionAndLoadCensusAndTemplates(results.Add);
            });
            versioning.NewVersionPushed(7);
            versioning.GetVersionFails();

            // The failure must release the static RPC lock, or the callback's new request could
            // not go out.
            Assert.False(BaseModule.IsRPCLocked);
            // Two sends: the first version request and the one the callback made at once.
            Assert.Equal(2, driver.Sent.Count);
            // A second failure answers the callback's request, giving two false results and no
            // third request.
            versioning.GetVersionFails();
            Assert.Equal(new List<bool> { false, false }, results);
        }

        [Fact]
        public void TheUpdateLoopRunsACallQueuedByAQueuedCallAndNeverRunsACallTwice()
        {
            var ran = new List<string>();
            // The first call queues another while it runs.
            driver.QueueToUpdateLoop(() => { ran.Add("first"); driver.QueueToUpdateLoop(() => ran.Add("queued by first")); });
            driver.QueueToUpdateLoop(() => throw new TimeoutException());

            // The first Update reaches the throwing call and propagates its TimeoutException.
            Assert.Throws<TimeoutException>(() => driver.Update());
            // A second Update that neither throws nor repeats "first" shows that each call ran
            // only once.
            driver.Update();
            Assert.Equal(new List<string> { "first", "queued by first" }, ran);
        }
    }
}
