-- The tables, columns and generators that the SQL in both Data.cs files names.

create table Tasks (
    TaskId integer not null primary key,
    TaskDate timestamp default current_timestamp not null,
    Estacion integer default 0 not null,
    Serial varchar(64) default '' not null,
    IP varchar(64) not null,
    Port integer default 37777 not null,
    UserName varchar(64) not null,
    Password varchar(64) not null,
    DateIni timestamp default current_timestamp not null,
    DateEnd timestamp default current_timestamp not null,
    IdIni integer default 0 not null,
    IdEnd integer default 0 not null,
    Type integer not null,
    Status integer default 0 not null,
    Result integer default 0 not null,
    ResultDate timestamp default current_timestamp not null,
    ResultMessage varchar(1024) default '' not null
);

create table Terminales (
    Estacion integer not null primary key,
    Serial varchar(64) not null,
    Modelo varchar(64),
    IP varchar(64) not null,
    Port integer not null,
    Descripcion varchar(128) not null,
    Host varchar(64),
    UserName varchar(64) not null,
    Password varchar(64) not null,
    Info blob sub_type text
);

create generator NumRecord;
create table Records (
    NumRecord integer not null primary key,
    UserID integer not null,
    AttDate timestamp not null,
    Door integer,
    VerifyMethod integer,
    Temperature varchar(16),
    IP varchar(64),
    Serial varchar(64)
);

create table UsuariosTerminal (
    ID integer not null primary key,
    UltimaActualizacion timestamp,
    Name varchar(128),
    UserType integer,
    UserStatus integer,
    UserTime integer,
    Psw varchar(64),
    DoorNum integer,
    TimeSectionNum integer,
    SpecialDaysScheduleNum integer,
    ValidBeginTime timestamp,
    ValidEndTime timestamp,
    Authority integer,
    Department varchar(64),
    UserTimeSectionsNum integer,
    StartTimeInPeriodOfValidity timestamp,
    AuthOverdueTime integer,
    HolidayGroupIndex integer,
    UpdateTime timestamp,
    FP0 blob,
    FP1 blob,
    FP2 blob,
    Foto1 blob,
    Face blob
);

create table Empleados (
    ClaveEmpleado integer not null primary key,
    Status integer,
    Nombre varchar(128),
    FechaDeContratacion timestamp,
    Referencia varchar(64),
    SeguroSocial varchar(32),
    TipoRelacion integer,
    RFC varchar(16),
    CURP varchar(20),
    ApellidoPaterno varchar(64),
    ApellidoMaterno varchar(64),
    ClaveDepartamento integer,
    ClavePuesto integer,
    ClavePlan integer,
    Calle varchar(128),
    Colonia varchar(64),
    Municipio varchar(64),
    TelefonoCasa varchar(32),
    EMail varchar(128),
    Sexo char(1)
);

create table UserTasks (
    TaskID integer not null,
    ID integer not null,
    primary key (TaskID, ID)
);

create generator NumFoto;
create table Fotos (
    NumFoto integer not null primary key,
    ID integer not null,
    Serial varchar(64),
    Foto blob
);
