namespace SMU.Model.Data
{
    /// <summary>
    /// Arb is free math; Graph refers to plotted data.
    /// </summary>
    public enum ExpressionType : int
    {
        /// <summary>
        /// An arbitrary mathematical expression.
        /// </summary>
        Arb = 0,
        /// <summary>
        /// An expression that refers to the graph
        /// </summary>
        Graph
    }
}
