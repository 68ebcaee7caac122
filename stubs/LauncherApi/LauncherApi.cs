// Stand-in for the sign-in, launcher and permissions APIs and the versions bucket, answering from data.json and bucket/ beside it.
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Text.Json.Nodes;

namespace LauncherApi
{
	public record UserRequest(string username);
	public record LoginRequest(string username, List<string> password);

	public static class LauncherApiServer
	{
		public const string Url = "http://127.0.0.1:5080";

		public static WebApplication Start()
		{
			var builder = WebApplication.CreateBuilder();
			builder.WebHost.UseUrls(Url);
			var app = builder.Build();

			var data = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.json")));
			var users = data["users"].AsObject();
			var serviceToken = data["serviceToken"].GetValue<string>();
			var userByToken = new ConcurrentDictionary<string, string>();

			JsonNode FindUser(string username)
			{
				return username != null && users.TryGetPropertyValue(username, out var user) ? user : null;
			}

			string Bearer(HttpRequest request)
			{
				var header = request.Headers.Authorization.ToString();
				return header.StartsWith("Bearer ") ? header.Substring("Bearer ".Length) : null;
			}

			JsonNode SignedInUser(HttpRequest request)
			{
				var token = Bearer(request);
				return token != null && userByToken.TryGetValue(token, out var username) ? FindUser(username) : null;
			}

			app.MapPost("/auth/havedevice", (UserRequest body) =>
			{
				var user = FindUser(body.username);
				return user == null ? Results.NotFound() : Results.Json(new { haveTotpDevice = user["haveTotpDevice"] });
			});

			app.MapPost("/auth/login", (LoginRequest body) =>
			{
				var user = FindUser(body.username);
				if (user == null || body.password == null || !body.password.Contains(user["password"].GetValue<string>()))
				{
					return Results.Json(new { message = $"Invalid user name or password for {body.username}.", messageCode = 401 }, statusCode: 401);
				}
				var token = Guid.NewGuid().ToString("N");
				userByToken[token] = body.username;
				var created = DateTime.UtcNow;
				return Results.Json(new { tokenCode = token, created, expired = created.AddHours(8), roles = user["roles"], message = $"Welcome, {body.username}." });
			});

			app.MapPost("/auth/forgotpassword", (UserRequest body) =>
			{
				return FindUser(body.username) == null ? Results.NotFound() : Results.Ok();
			});

			app.MapGet("/auth/checktoken", (HttpRequest request) =>
			{
				return SignedInUser(request) == null ? Results.Unauthorized() : Results.Ok();
			});

			app.MapGet("/api/instances", (HttpRequest request) =>
			{
				var user = SignedInUser(request);
				return user == null ? Results.Unauthorized() : Results.Json(user["instances"]);
			});

			app.MapPost("/internal/userinfo", (HttpRequest request, UserRequest body) =>
			{
				if (Bearer(request) != serviceToken)
				{
					return Results.Unauthorized();
				}
				var user = FindUser(body.username);
				return user == null ? Results.NotFound() : Results.Json(new { Username = body.username, Email = user["email"], Applications = user["applications"] });
			});

			app.MapGet("/bucket/{**path}", (string path) =>
			{
				var file = Path.Combine(AppContext.BaseDirectory, "bucket", path);
				return File.Exists(file) ? Results.File(file, "application/octet-stream") : Results.NotFound();
			});

			app.Start();
			return app;
		}

		public static void Main()
		{
			Start().WaitForShutdown();
		}
	}
}
