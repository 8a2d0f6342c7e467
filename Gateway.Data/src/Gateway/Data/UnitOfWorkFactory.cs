/*
 * Creates units of work, each on a fresh GatewayContext, after the constructor has blocked until
 * the database can be used. The constructor loops on two flags: first it registers an initializer
 * that migrates GatewayContext to the latest version, then it opens and disposes a
 * non-transactional unit of work as a readiness probe. Each recognised failure is logged and
 * followed by a five-second sleep before the next try, with no retry limit; any other exception
 * leaves the constructor.
 */
namespace Gateway.Data
{
    using System;
    using System.Data;
    using System.Data.Entity;
    using System.Data.Entity.Core;
    using System.Data.SqlClient;
    using System.Reflection;
    using System.Threading;

    using Gateway.Data.Migrations;

    using ProjectBase.Data.EntityFramework;
    using ProjectBase.Logging;
    using ProjectBase.Tools.Logging.Wrapper;

    public class UnitOfWorkFactory : IUnitOfWorkFactory
    {
        /// <summary>
        /// time between tentatives
        /// </summary>
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds( 5 );

        private static readonly ILogger Logger = LoggerHelper.GetLogger( typeof( UnitOfWorkFactory ) );

        public UnitOfWorkFactory()
        {
            Logger.LogDebug( "Instanciating the UnitOfWorkFactory..." );
            bool dbOk = false;
            bool dbReady = false;
            // Steps already done are skipped on later passes: if the probe fails twice, the
            // initializer is registered once and the probe runs three times, with 10 seconds of
            // sleep in all.
            while( !dbOk || !dbReady )
            {
                if( !dbOk )
                {
                    try
                    {
                        Database.SetInitializer<GatewayContext>( new MigrateDatabaseToLatestVersion<GatewayContext, Gateway.Data.Migrations.Configuration>() );
                        dbOk = true;
                        Logger.LogDebug( "Database has been initialized." );
                    }
                    catch( TargetInvocationException e )
                    {
                        // Only a ProviderIncompatibleException wrapped in
                        // TargetInvocationException is retried; continue restarts the loop without
                        // running the probe.
                        var providerIncompatibleException = e.InnerException as ProviderIncompatibleException;
                        if( providerIncompatibleException != null )
                        {
                            LogErrorAndWait( "Could not initialized the Data layer. Check the DB state and/or connection string.", providerIncompatibleException );
                            continue;
                        }
                        else
                            throw;
                    }
                }
                if( !dbReady )
                {
                    try
                    {
                        // Checks that the data layer can be accessed.
                        Logger.LogDebug( "Checking that the database is ready..." );
                        // The unit of work is disposed at once; all that matters is whether its
                        // construction throws.
                        using( this.Create( false ) )
                        {
                        }
                        dbReady = true;
                        Logger.LogDebug( "The database is ready." );
                    }
                    catch( System.Data.DataException e )
                    {
                        LogErrorAndWait( "Could not access the SQL Database. Database might be in mirror state.", e );
                    }
                    catch( ProjectBase.Data.EntityFramework.DataException e )
                    {
                        LogErrorAndWait( "Could not access the SQL Database. Database might be in mirror state.", e );
                    }
                }
            }
            Logger.LogDebug( "The UnitOfWorkFactory has been instanciated." );
        }

        /// <summary>
        /// This method provide an abstracted creation.
        /// </summary>
        /// <returns>
        /// A new <see cref="IUnitOfWork"/>.
        /// </returns>
        public IUnitOfWork Create( bool beginTransaction )
        {
            // Each call gets its own new GatewayContext, so two units of work never share one
            // context.
            return new UnitOfWork( new GatewayContext(), beginTransaction, LoggerHelper.LoggerFactory );
        }

        private static void LogErrorAndWait( string comment, Exception e )
        {
            // With the 5-second Timeout the log reads "<comment> Will retry in 5 seconds."
            // followed by a new line and the exception text.
            Logger.LogErrorFormat( "{0} Will retry in {1} seconds.{2}{3}", comment, Timeout.TotalSeconds, Environment.NewLine, e );
            Thread.Sleep( Timeout );
        }
    }
}
