// Stand-in for the rewards server: serves the seed file beside it, on the address of --urls.
using RewardsServer;

var store = Store.Load(Path.Combine(AppContext.BaseDirectory, "seed.json"));
Server.Create(args, store).Run();
