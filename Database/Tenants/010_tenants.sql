-- The tenants database: one row per tenant (an organisation with its own product database).
-- Read by Mimerex.Global's TenantCache ("select * from Tenant": id, Organization, Domain,
-- ConnectionString, IsProvider) and Multitenant. A new tenants database holds no tenant.

CREATE TABLE [dbo].[Tenant] (
    [id] int IDENTITY(1,1) NOT NULL,
    [Organization] nvarchar(400) NOT NULL,
    [Domain] nvarchar(400) NULL,
    [ConnectionString] nvarchar(2000) NOT NULL,
    [IsProvider] bit NOT NULL DEFAULT 0,
    CONSTRAINT [PK_Tenant] PRIMARY KEY ([id])
);
GO
