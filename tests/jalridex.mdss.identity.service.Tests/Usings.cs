global using Xunit;
global using Microsoft.Extensions.DependencyInjection;
global using Microsoft.AspNetCore.Builder;
