-- Tables mapped by the [Table]/[Column] attributes of the models under src/. Safe to run again.

CREATE TABLE IF NOT EXISTS generos (
    id     serial PRIMARY KEY,
    nombre text NOT NULL UNIQUE
);

CREATE TABLE IF NOT EXISTS estados_civiles (
    id     serial PRIMARY KEY,
    nombre text NOT NULL UNIQUE
);

CREATE TABLE IF NOT EXISTS nacionalidades (
    id     serial PRIMARY KEY,
    nombre text NOT NULL UNIQUE
);

CREATE TABLE IF NOT EXISTS instrucciones (
    id     serial PRIMARY KEY,
    nombre text NOT NULL UNIQUE
);

CREATE TABLE IF NOT EXISTS profesiones (
    id     serial PRIMARY KEY,
    nombre text NOT NULL UNIQUE
);

CREATE TABLE IF NOT EXISTS condiciones (
    id     serial PRIMARY KEY,
    nombre text NOT NULL UNIQUE
);

CREATE TABLE IF NOT EXISTS consultas_personas (
    cedula               text PRIMARY KEY,
    nombre               text NOT NULL,
    id_genero            integer,
    fecha_nacimiento     timestamp,
    id_estado_civil      integer,
    conyuge              text,
    id_nacionalidad      integer,
    fecha_cedulacion     timestamp,
    lugar_domicilio      text NOT NULL,
    calle_domicilio      text,
    numeracion_domicilio text,
    nombre_madre         text,
    nombre_padre         text,
    lugar_nacimiento     text NOT NULL,
    id_instruccion       integer,
    id_profesion         integer,
    id_condicion         integer,
    fecha_consulta       timestamp NOT NULL,
    fecha_expira         timestamp NOT NULL,
    total_consultas      integer NOT NULL,
    email                text,
    telefono             text,
    celular              text,
    tipo_licencia        text,
    licencia_fecha_desde text,
    licencia_fecha_hasta text,
    tipo_sangre          text,
    fecha_defuncion      timestamp,
    lugar_defuncion      text,
    motivo_defuncion     text
);

CREATE TABLE IF NOT EXISTS apikeys_empresas (
    id      serial PRIMARY KEY,
    empresa text NOT NULL,
    apikey  text NOT NULL,
    activa  boolean NOT NULL
);

CREATE TABLE IF NOT EXISTS historial_consultas (
    id               serial PRIMARY KEY,
    cedula           text NOT NULL,
    id_apikey        integer NOT NULL,
    ip_cliente       text NOT NULL,
    fecha            timestamp NOT NULL,
    tipo_consulta_id smallint NOT NULL,
    exito            boolean NOT NULL,
    duracion_ms      integer,
    mensaje          text NOT NULL
);

CREATE TABLE IF NOT EXISTS configuracion_consulta (
    id              serial PRIMARY KEY,
    dias_expiracion integer NOT NULL
);

CREATE TABLE IF NOT EXISTS historial_conyuges (
    id               serial PRIMARY KEY,
    cedula           text NOT NULL,
    conyuge_anterior text NOT NULL,
    conyuge_nuevo    text NOT NULL,
    fecha            timestamp NOT NULL DEFAULT now()
);
