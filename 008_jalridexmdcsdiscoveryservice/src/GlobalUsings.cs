// The part's files were written against project-wide imports of its libraries.
global using jalridex.mdcs.common;
global using jalridex.mdcs.data.layer;
global using jalridex.mdcs.eventbus;
global using jalridex.mdcs.file.operations;
global using jalridex.mdcs.logging.client;
global using jalridex.mdcs.models;
