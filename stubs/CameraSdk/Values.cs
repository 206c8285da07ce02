// Stand-in for the vendor camera SDK (a device SDK that is not here): the compound value types a
// camera property can carry. The program only passes them through, so they hold their parts.
namespace GARTARO.CameraSdk;

public readonly record struct ValueColorFloat(float Red, float Green, float Blue);

public readonly record struct ValueArea(int Width, int Height);

public readonly record struct ValueAreaFloat(float Width, float Height);

public readonly record struct ValueRange(int Min, int Max);

public readonly record struct ValueRangeFloat(float Min, float Max);

public readonly record struct ValuePoint(int X, int Y);

public readonly record struct ValueRect(int X, int Y, int Width, int Height);
