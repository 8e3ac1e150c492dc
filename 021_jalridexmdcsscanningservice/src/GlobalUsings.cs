// Files once found these through the parent namespace jalridex.mdcs.scanning, whose copies now stand in 027.
global using jalridex.mdss.core.infrastructure;
global using jalridex.mdcs.common;
global using MediatR;
global using LogLevel = Microsoft.Extensions.Logging.LogLevel;
global using static jalridex.mdcs.common.HandlerResponse;
