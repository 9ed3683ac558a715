namespace Bravedor { public class Placeholder { } }
