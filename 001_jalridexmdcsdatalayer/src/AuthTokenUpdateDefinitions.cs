/*
 * Builds a MongoDB update definition that sets an auth token's Expires field to the given time.
 */
using System;
using MongoDB.Driver;
using jalridex.mdcs.models;

namespace jalridex.mdcs.data.layer;

public static class AuthTokenUpdateDefinitions
{
   public static UpdateDefinition<AuthToken> ExpirationTime(DateTime dateTime)
   {
       return Builders<AuthToken>.Update.Set(e => e.Expires, dateTime);
   }
}
