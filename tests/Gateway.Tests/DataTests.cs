/*
 * Tests the data layer against a real PostgreSQL database and, separately, two helper classes.
 * DatabaseFixture drops the gtw and dbo schemas before creating the UnitOfWorkFactory, and xUnit
 * creates it once for the Database collection, which also holds ApiTests. Each DataTests test
 * writes through a unit of work that Commit commits, then reads through a fresh one created with
 * false. Open and Strings go around the data layer with raw SQL to check the schema and migration
 * history. DataHelperTests needs no database and belongs to no collection.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.Entity.Migrations;
using System.Globalization;
using System.IO;
using System.Linq;
using Gateway.Core;
using Gateway.Data;
using GateWay.Data.Common;
using Npgsql;
using ProjectBase.Data.EntityFramework;
using ProjectBase.Data.Exceptions;
using Xunit;

namespace Gateway.Tests
{
    /// <summary>
    /// Empties the database of the GatewayContext connection string (gateway_test) and starts the
    /// data layer on it as the host does, which runs every migration.
    /// </summary>
    public sealed class DatabaseFixture
    {
        public DatabaseFixture()
        {
            // dbo holds __MigrationHistory, so dropping it along with gtw means the factory starts
            // with no recorded migrations and builds every table again; CASCADE removes the tables
            // inside each schema.
            using (var connection = DataTests.Open())
            using (var command = new NpgsqlCommand("DROP SCHEMA IF EXISTS gtw CASCADE; DROP SCHEMA IF EXISTS dbo CASCADE", connection))
            {
                command.ExecuteNonQuery();
            }

            Factory = new UnitOfWorkFactory();
        }

        public UnitOfWorkFactory Factory { get; }
    }

    /// <summary>
    /// The name must match the [Collection("Database")] on ApiTests and DataTests; test classes in
    /// one collection never run in parallel with each other.
    /// </summary>
    [CollectionDefinition("Database", DisableParallelization = true)]
    public class DatabaseCollection : ICollectionFixture<DatabaseFixture>
    {
    }

    [Collection("Database")]
    public class DataTests
    {
        private readonly IUnitOfWorkFactory _factory;

        public DataTests(DatabaseFixture fixture)
        {
            _factory = fixture.Factory;
        }

        /// <summary>
        /// The caller owns the returned open connection and must dispose it; the connection string
        /// comes from the GatewayContext entry of the test configuration.
        /// </summary>
        internal static NpgsqlConnection Open()
        {
            var connection = new NpgsqlConnection(ConfigurationManager.ConnectionStrings["GatewayContext"].ConnectionString);
            connection.Open();
            return connection;
        }

        /// <summary>
        /// Reads column 0 of each row as a string and sorts ordinally, so the comparisons depend on
        /// neither the database's row order nor the culture. For example, "Agents.ID" sorts before
        /// "Agents.IsPublished" because 'D' is below 's'.
        /// </summary>
        private static List<string> Strings(string sql)
        {
            var values = new List<string>();
            using (var connection = Open())
            using (var reader = new NpgsqlCommand(sql, connection).ExecuteReader())
            {
                while (reader.Read())
                {
                    values.Add(reader.GetString(0));
                }
            }

            return values.OrderBy(v => v, StringComparer.Ordinal).ToList();
        }

        /// <summary>
        /// If work throws, Commit is never reached and the unit of work is only disposed.
        /// </summary>
        private void Commit(Action<IUnitOfWork> work)
        {
            using (var uow = _factory.Create())
            {
                work(uow);
                uow.Commit();
            }
        }

        [Fact]
        public void MigrationsFromAnEmptyDatabaseReachTheModelAndLeaveNothingPending()
        {
            // The whole sorted column list is compared, so a missing, extra or renamed column in
            // gtw fails the test.
            Assert.Equal(
                new[]
                {
                    "Agents.ID", "Agents.IsPublished", "Agents.IsUp", "Agents.Name", "Agents.RootUrl", "Agents.Version",
                    "Events.CallbackOperation", "Events.CallbackUrl", "Events.Criteria", "Events.ID", "Events.ListenerName",
                    "Events.WorkflowInstanceKey", "Notifications.ID", "Notifications.Name", "Notifications.Notif"
                },
                Strings("SELECT table_name || '.' || column_name FROM information_schema.columns WHERE table_schema = 'gtw'"));
            // Ten rows, one per migration applied from the empty database.
            Assert.Equal(10, Strings("SELECT \"MigrationId\" FROM dbo.\"__MigrationHistory\"").Count);

            // A second start: nothing pending, and Update throws if the model differs from the last migration.
            var configuration = (DbMigrationsConfiguration)Activator.CreateInstance(
                typeof(UnitOfWorkFactory).Assembly.GetType("Gateway.Data.Migrations.Configuration"), true);
            var migrator = new DbMigrator(configuration);
            Assert.Empty(migrator.GetPendingMigrations());
            migrator.Update();
        }

        [Fact]
        public void AgentsAreSavedReadUpdatedAndDeleted()
        {
            var name = "agent-" + Guid.NewGuid();
            var agent = Agent.Create(name, "1.0", new Uri("http://localhost:9001/"));
            Commit(uow => uow.AgentRepository.Save(agent));
            // After the commit the entity is marked Persisted, so the second Save below updates
            // the row instead of inserting another.
            Assert.Equal(EEntityState.Persisted, agent.EntityState);
            agent.IsUp = true;
            Commit(uow => uow.AgentRepository.Save(agent));

            // Reads use a unit of work created with false and are never committed.
            using (var uow = _factory.Create(false))
            {
                Agent read;
                Assert.True(uow.AgentRepository.TryGetAgent(agent.ID, out read));
                Assert.True(read.IsUp);
                Assert.Equal(EEntityState.Persisted, read.EntityState);
                Assert.Equal(agent.ID, uow.AgentRepository.GetAgents(name).Single().ID);
                Assert.True(uow.AgentRepository.TryGetAgent(name, "http://localhost:9001/", out read));
                // The lookup by name and URL needs both to match: the same name with port 9002
                // finds nothing.
                Assert.False(uow.AgentRepository.TryGetAgent(name, "http://localhost:9002/", out read));
            }

            Commit(uow => uow.AgentRepository.Delete(agent.ID));
            using (var uow = _factory.Create(false))
            {
                Agent read;
                Assert.False(uow.AgentRepository.TryGetAgent(agent.ID, out read));
            }

            // The row is gone: deleting it again finds nothing.
            Assert.Throws<ConcurrencyException>(() => Commit(uow => uow.AgentRepository.Delete(agent)));
        }

        [Fact]
        public void EventsAreListedByListenerNameThenWorkflowInstanceKey()
        {
            var run = Guid.NewGuid().ToString("N");
            // Each code gives a listener prefix and a key: "b1" becomes listener "b"+run with key
            // "1". They are saved as b1, a2, a1, so only sorting by listener and then key yields
            // a1, a2, b1.
            var events = new[] { "b1", "a2", "a1" }.Select(k =>
            {
                var evt = Event.Create();
                evt.ListenerName = k[0] + run;
                evt.WorkflowInstanceKey = k.Substring(1);
                return evt;
            }).ToList();
            Commit(uow => events.ForEach(uow.EventRepository.Save));

            using (var uow = _factory.Create(false))
            {
                var listed = uow.EventRepository.GetAll().Where(e => e.ListenerName.EndsWith(run)).Select(e => e.ListenerName[0] + e.WorkflowInstanceKey);
                Assert.Equal(new[] { "a1", "a2", "b1" }, listed);
                string noUrl = null;
                // None of the three events sets CallbackUrl, so all three match the null test; the
                // run suffix excludes rows from other tests.
                Assert.Equal(3, uow.EventRepository.Query(e => e.CallbackUrl == noUrl).Count(e => e.ListenerName.EndsWith(run)));
                // events[1] is the one made from "a2", so its key is "2"; its ID was set when it
                // was saved.
                var id = events[1].ID;
                Assert.Equal("2", uow.EventRepository.GetFirstOrDefault(e => e.ID == id).WorkflowInstanceKey);
            }
        }

        [Fact]
        public void NotificationObjectIsStoredAndReadBack()
        {
            var notification = Notification.Create();
            notification.Name = "queue-" + Guid.NewGuid();
            notification.NotificationObject = new List<string> { "first", "second" };
            Commit(uow => uow.NotificationRepository.Save(notification));
            // The ID is set by the save, so a positive value shows the row was inserted.
            Assert.True(notification.ID > 0);

            using (var uow = _factory.Create(false))
            {
                var read = uow.NotificationRepository.Query(n => n.Name == notification.Name).Single();
                Assert.Equal(notification.ID, read.ID);
                // The cast shows the object comes back as a List<string> with its items in their
                // original order.
                Assert.Equal(new[] { "first", "second" }, (List<string>)read.NotificationObject);
            }
        }

        [Fact]
        public void UnitOfWorkDisposedWithoutCommitStoresNothing()
        {
            var agent = Agent.Create("uncommitted", "1.0", new Uri("http://localhost:9003/"));
            // The unit of work is disposed without Commit, so the save is dropped and the agent
            // stays New.
            using (var uow = _factory.Create(true))
            {
                uow.AgentRepository.Save(agent);
            }

            using (var uow = _factory.Create(false))
            {
                Agent read;
                Assert.False(uow.AgentRepository.TryGetAgent(agent.ID, out read));
            }

            Assert.Equal(EEntityState.New, agent.EntityState);
        }
    }

    public class DataHelperTests
    {
        [Fact]
        public void ExpressionHelperTurnsInfixIntoPostfixAndEvaluatesIt()
        {
            // "1+2*3" becomes postfix "1 2 3*+" because * binds tighter than +, and it evaluates
            // to 1 + 6 = 7.
            Assert.Equal("1 2 3*+", ExpressionHelper.RpnExp("1+2*3"));
            Assert.Equal(7d, ExpressionHelper.GetValueByRpn(ExpressionHelper.RpnExp("1+2*3")));
            // 10/4 gives 2.5 and then 2.5 - 1 gives 1.5, so division is not truncated to whole
            // numbers.
            Assert.Equal(1.5d, ExpressionHelper.GetValueByRpn(ExpressionHelper.RpnExp("10/4-1")));
            Assert.Equal(true, ExpressionHelper.GetValueByRpn(ExpressionHelper.RpnExp("((1+2)*3>=9)&&(2<3)")));
            Assert.Equal(false, ExpressionHelper.GetValueByRpn(ExpressionHelper.RpnExp("\"abc\"==\"abd\"")));

            Func<string, object> eval = e => ExpressionHelper.GetValueByRpn(ExpressionHelper.RpnExp(e));
            // Comparisons and + bind tighter than a pending &&, and * tighter than a comparison.
            Assert.Equal(true, eval("1<2&&3<4"));
            Assert.Equal(true, eval("1<2&&1+2<4"));
            // * is applied first, so this is 5 > 6, which is false.
            Assert.Equal(false, eval("5>2*3"));
            // Operator signs in quotes are text, "" is a value, bools compare, a string may follow a number.
            Assert.Equal(true, eval("\"a-b<c&d\"==\"a-b<c&d\""));
            Assert.Equal(true, eval("\"a\"!=\"\""));
            Assert.Equal(true, eval("1<2==true"));
            Assert.Equal(true, eval("2>1&&\"a\"==\"a\""));
            // Numbers read the same under a culture with a decimal comma.
            var culture = CultureInfo.CurrentCulture;
            // de-DE writes decimals with a comma; the expression below still uses dots and must
            // add up to 1.75 under it.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.Equal(true, eval("0.25+1.5==1.75"));
            }
            finally
            {
                // Restored in finally, so later tests on this thread run under the original
                // culture even if the assert fails.
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void RegexCheckHelperAcceptsAndRefusesNamesAndImagePaths()
        {
            // Letters, including a Unicode escape outside ASCII, digits and underscore pass; a
            // hyphen or an empty name fails.
            Assert.True(RegexCheckHelper.NameCharCheck("Agent_1\u4e2d"));
            Assert.False(RegexCheckHelper.NameCharCheck("agent-1"));
            Assert.False(RegexCheckHelper.NameCharCheck(string.Empty));
            // 32 characters is the longest length accepted, and 33 is refused.
            Assert.True(RegexCheckHelper.NameLengthCheck(new string('a', 32)));
            Assert.False(RegexCheckHelper.NameLengthCheck(new string('a', 33)));
            // A .png in the existing temp folder passes. The same name in a new Guid-named folder,
            // which does not exist, is refused, and so is an upper-case .JPG.
            Assert.True(RegexCheckHelper.ImagePathCheck(Path.Combine(Path.GetTempPath(), "x.png")));
            Assert.False(RegexCheckHelper.ImagePathCheck(Path.Combine(Path.GetTempPath(), "x.JPG")));
            Assert.False(RegexCheckHelper.ImagePathCheck(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "x.png")));
        }
    }
}
