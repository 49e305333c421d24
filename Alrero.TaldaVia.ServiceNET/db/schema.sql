-- The tables and columns that the service reads (MariaDB).
CREATE TABLE IF NOT EXISTS sf_guard_user (
  id INT AUTO_INCREMENT PRIMARY KEY,
  first_name VARCHAR(255), last_name VARCHAR(255), email_address VARCHAR(255),
  username VARCHAR(128) NOT NULL UNIQUE,
  algorithm VARCHAR(128) DEFAULT 'sha1', salt VARCHAR(128), password VARCHAR(128),
  is_active TINYINT(1) DEFAULT 1, is_super_admin TINYINT(1) DEFAULT 0,
  last_login DATETIME, cliente_id INT, created_at DATETIME, updated_at DATETIME
);

CREATE TABLE IF NOT EXISTS token (
  id INT AUTO_INCREMENT PRIMARY KEY,
  token_guid CHAR(36), user_id INT, result VARCHAR(64), ip_address VARCHAR(64),
  created_at DATETIME, updated_at DATETIME, date_thru DATETIME,
  KEY (token_guid), KEY (user_id, created_at)
);

CREATE TABLE IF NOT EXISTS entidad (
  id INT AUTO_INCREMENT PRIMARY KEY,
  nya VARCHAR(255), domicilio VARCHAR(255), mail VARCHAR(255), fecha_nac DATETIME,
  documento VARCHAR(32), tipo_doc VARCHAR(16), sexo VARCHAR(16), observacion TEXT,
  activo TINYINT(1) DEFAULT 1, localidad_id INT
);

CREATE TABLE IF NOT EXISTS cliente (
  id INT AUTO_INCREMENT PRIMARY KEY,
  entidad_id INT, cuit VARCHAR(32), contacto VARCHAR(255), fechaalta DATETIME, tipofactura VARCHAR(16)
);

CREATE TABLE IF NOT EXISTS vehiculo_tipo (
  id INT AUTO_INCREMENT PRIMARY KEY,
  nombre VARCHAR(255), imagen VARCHAR(255)
);

CREATE TABLE IF NOT EXISTS vehiculo (
  id INT AUTO_INCREMENT PRIMARY KEY,
  marca VARCHAR(255), chapa VARCHAR(32), tipo_vehiculo VARCHAR(255), color VARCHAR(64), combustible VARCHAR(64),
  cliente_id INT, vehiculo_tipo_id INT, odometro DOUBLE, conductor_id INT, codigo VARCHAR(64)
);

CREATE TABLE IF NOT EXISTS equipo_vehiculo (
  id INT AUTO_INCREMENT PRIMARY KEY,
  consumo DOUBLE, equipo_id INT, fechaalta DATETIME, fechabaja DATETIME, intervalo INT, serie VARCHAR(64),
  vehiculo_id INT
);

CREATE TABLE IF NOT EXISTS chip (
  id INT AUTO_INCREMENT PRIMARY KEY,
  imei VARCHAR(32), empresa VARCHAR(255), numero VARCHAR(32), servicio VARCHAR(255),
  costo_fijo DECIMAL(12,2), costo_variable DECIMAL(12,2), equipo_vehiculo_id INT
);

CREATE TABLE IF NOT EXISTS punto (
  id INT AUTO_INCREMENT PRIMARY KEY,
  latitud DOUBLE, longitud DOUBLE, lat2string VARCHAR(32), lng2string VARCHAR(32)
);

CREATE TABLE IF NOT EXISTS ultimo_punto (
  equipo_vehiculo_id INT PRIMARY KEY,
  punto_id INT, fechahora DATETIME, fechahora_real DATETIME, velocidad DOUBLE, curso INT, gpio INT,
  senal INT, distancia DOUBLE, ubicacion VARCHAR(255), ignicion TINYINT(1), caracteristica_id INT
);

CREATE TABLE IF NOT EXISTS alerta (
  id INT AUTO_INCREMENT PRIMARY KEY,
  mail VARCHAR(255), telefono VARCHAR(64), contacto_id INT, alarma_id INT
);
