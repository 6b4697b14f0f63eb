CREATE ROLE world LOGIN PASSWORD 'world';
CREATE DATABASE world OWNER world;
\c world
SET ROLE world;
CREATE TABLE avatars (user_no int, slot smallint, name varchar(20) UNIQUE, shape smallint, hair smallint, hair_color smallint, face smallint, PRIMARY KEY (user_no, slot));
