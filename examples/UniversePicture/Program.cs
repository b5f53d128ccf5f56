/*
 * Renders one universe to a binary PPM file:
 *   dotnet run --project examples/UniversePicture -- SEED UNIVERSE WIDTH HEIGHT OUT.ppm
 * The bytes come straight from UniverseGenerator.Render, which are already the P6 layout: RGB,
 * row-major from the top-left.
 */
using System.Globalization;
using System.Text;
using GarvoRix.Universe;

if (args.Length != 5)
{
    Console.Error.WriteLine("usage: UniversePicture SEED UNIVERSE WIDTH HEIGHT OUT.ppm");
    return 2;
}

var numbers = args[..4].Select(a => int.Parse(a, CultureInfo.InvariantCulture)).ToArray();
var (seed, universe, width, height) = (numbers[0], numbers[1], numbers[2], numbers[3]);
var pixels = UniverseGenerator.Render(seed, width, height, universe);

using var file = File.Create(args[4]);
file.Write(Encoding.ASCII.GetBytes($"P6\n{width} {height}\n255\n"));
file.Write(pixels);
Console.WriteLine($"{args[4]}: {UniverseRecipe.FromSeed(seed, universe).Title}, {width}x{height}");
return 0;
