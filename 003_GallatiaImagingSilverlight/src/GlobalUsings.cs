global using Gallatia.Imaging.Core;
