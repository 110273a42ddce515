// The SCIM library's types (stubs/Scim) are named unqualified throughout this part.
global using Microsoft.SCIM;
