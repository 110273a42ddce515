// 008's custom-app export models (XML), in a namespace 017's callers don't import
global using MimerexApplicationXmlModel = Mimerex.API.Common.Model.CustomApps.XmlModels.MimerexApplicationXmlModel;
