/*
 * The pages and wizards name the parameter types as ParaCtrl.ParaDef, ParaCtrl.OperationMode,
 * ParaCtrl.GroupDef and so on. A using directive does not bring in a nested namespace, so this
 * alias makes ParaCtrl mean GaldeVik.Protocol.ParaCtrl in every file of the program.
 */
global using ParaCtrl = GaldeVik.Protocol.ParaCtrl;
