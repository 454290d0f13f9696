namespace NorsaVex.Compass.Setup.Controller
{
}
