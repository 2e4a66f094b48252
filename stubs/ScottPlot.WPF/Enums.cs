// Stands in for ScottPlot 4: the enums the project's plots pass.
namespace ScottPlot;

public enum Alignment { UpperLeft, UpperCenter }

public enum LineStyle { Solid, Dash, Dot }

public enum MarkerShape { openCircle }

public enum Orientation { Vertical, Horizontal }
