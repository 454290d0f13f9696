namespace NorsaVex.Compass.DataModel
{
	using GlobalEnum = NorsaVex.Compass.CommonDataModel.GlobalEnum;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.ServerCommunication;
}
