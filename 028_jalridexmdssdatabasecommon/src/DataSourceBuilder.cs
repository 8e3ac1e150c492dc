/*
 * Creates the Npgsql data source used by database contexts. It reads the connection string from
 * the POSTGRESQL_URL environment variable and sets pool bounds and idle pruning.
 */
using System;
using System.Text.Json.Serialization;
using jalridex.mdcs.common;
using Microsoft.Extensions.Logging;
using Npgsql;
using NpgsqlTypes;

namespace jalridex.mdss.database.common;

public static class DataSourceBuilder
{
	/// <summary>
	/// Up to minPoolSize connections stay open. Extra connections idle past the set lifetime are
	/// pruned. EnableDynamicJson maps arbitrary CLR types to json columns through System.Text.Json.
	/// </summary>
	public static NpgsqlDataSource BuildContextDataSource(int minPoolSize, int maxPoolSize)
	{

		var connString = Environment.GetEnvironmentVariable("POSTGRESQL_URL");
		var dataSourceBuilder = new NpgsqlDataSourceBuilder(connString);
		dataSourceBuilder.EnableDynamicJson();
		dataSourceBuilder.ConnectionStringBuilder.MaxPoolSize = maxPoolSize;
		dataSourceBuilder.ConnectionStringBuilder.MinPoolSize = minPoolSize;
		dataSourceBuilder.ConnectionStringBuilder.ConnectionIdleLifetime = 60; // 1 minute (in seconds)
		dataSourceBuilder.ConnectionStringBuilder.ConnectionPruningInterval = 10; // 10 seconds (in seconds)
		return dataSourceBuilder.Build();
	}
}
